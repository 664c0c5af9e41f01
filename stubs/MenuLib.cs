// Stand-in for the MenuLib mod library and the TMPro text its widgets carry: a popup page that
// holds its widgets in order under its scroll view, labels, buttons, toggles, sliders and a popup.
// Nothing is drawn; the widgets keep their text and call their callbacks when used.
using System;
using MenuLib.MonoBehaviors;
using MenuLib.Structs;
using TMPro;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace MenuLib.Structs
{
    public struct Padding
    {
        public float left, top, right, bottom;
        public Padding(float left, float top, float right, float bottom) { this.left = left; this.top = top; this.right = right; this.bottom = bottom; }
    }
}

namespace MenuLib.MonoBehaviors
{
    public abstract class REPOElement : MonoBehaviour
    {
        public TextMeshProUGUI labelTMP;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class REPOLabel : REPOElement { }

    public class REPOButton : REPOElement
    {
        public Action onClick;
    }

    public class REPOToggle : REPOElement
    {
        public Action<bool> onToggle;
        public bool state;
        public void SetState(bool value, bool invokeCallback)
        {
            state = value;
            if (invokeCallback) onToggle?.Invoke(value);
        }
    }

    public class REPOSlider : REPOElement
    {
        public TextMeshProUGUI descriptionTMP;
        string currentDescription;
        public Action<int> onValueChanged;
        public float value, min, max;
        /// <summary>Set for an option slider: the value is the index of the chosen option.</summary>
        public string[] stringOptions;
        internal void SetDescription(string text) => descriptionTMP.text = currentDescription = text;
        /// <summary>Clamped to min..max and rounded to a whole step.</summary>
        public void SetValue(float newValue, bool invokeCallback)
        {
            value = (float)Math.Round(Math.Clamp(newValue, min, max));
            if (invokeCallback) onValueChanged?.Invoke((int)value);
        }
    }

    public class REPOPopupPage : MonoBehaviour
    {
        public enum PresetSide { Left, Right }
        public TextMeshProUGUI headerTMP;
        public Transform scrollView;
        public Padding maskPadding;
        /// <summary>Asked on Escape whether the page may close; none means it may.</summary>
        public Func<bool> onEscapePressed;
        public bool isOpen { get; private set; }

        /// <summary>
        /// Only parents the built element under the scroll view. The paddings are ignored and
        /// nothing is laid out, whereas MenuLib spaces elements by them.
        /// </summary>
        public void AddElementToScrollView(Func<Transform, RectTransform> builder, float topPadding = 0f, float bottomPadding = 0f) =>
            builder(scrollView).SetParent(scrollView);
        /// <summary>
        /// Only marks the page open; openOnTop is ignored and nothing is shown, unlike MenuLib,
        /// which opens the page through the game's menu manager.
        /// </summary>
        public void OpenPage(bool openOnTop) => isOpen = true;
        /// <summary>
        /// Always destroys the page and ignores its argument, whether or not the page was created
        /// to be cached.
        /// </summary>
        public void ClosePage(bool closePagesAddedOnTop)
        {
            isOpen = false;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        void Update()
        {
            if (isOpen && Input.GetKeyDown(KeyCode.Escape) && (onEscapePressed?.Invoke() ?? true)) ClosePage(false);
        }
    }
}

namespace MenuLib
{
    public static class MenuAPI
    {
        static GameObject UI(string name, Transform parent)
        {
            var o = new GameObject(name, typeof(RectTransform));
            o.transform.SetParent(parent);
            return o;
        }

        static T Element<T>(string text, Transform parent) where T : REPOElement
        {
            var element = UI(text, parent).AddComponent<T>();
            element.labelTMP = element.gameObject.AddComponent<TextMeshProUGUI>();
            element.labelTMP.text = text;
            return element;
        }

        public static REPOPopupPage CreateREPOPopupPage(string headerText, REPOPopupPage.PresetSide presetSide, bool shouldCachePage = false, bool pageDimmerVisibility = false, float spacing = 5f)
        {
            var page = UI(headerText, null).AddComponent<REPOPopupPage>();
            page.headerTMP = UI("Header", page.transform).AddComponent<TextMeshProUGUI>();
            page.headerTMP.text = headerText;
            page.scrollView = UI("Scroll View", page.transform).transform;
            return page;
        }

        public static REPOLabel CreateREPOLabel(string text, Transform parent) => Element<REPOLabel>(text, parent);

        public static REPOButton CreateREPOButton(string text, Action onClick, Transform parent)
        {
            var button = Element<REPOButton>(text, parent);
            button.onClick = onClick;
            return button;
        }

        /// <summary>
        /// Keeps only the label, the callback and the starting state. The position and both button
        /// texts, which MenuLib uses to draw the toggle, are ignored.
        /// </summary>
        public static REPOToggle CreateREPOToggle(string text, Action<bool> onToggle, Transform parent, Vector2 localPosition = default, string leftButtonText = "ON", string rightButtonText = "OFF", bool defaultValue = false)
        {
            var toggle = Element<REPOToggle>(text, parent);
            toggle.onToggle = onToggle;
            toggle.state = defaultValue;
            return toggle;
        }

        public static REPOSlider CreateREPOSlider(string text, string description, Action<int> onValueChanged, Transform parent, Vector2 localPosition = default, int min = 0, int max = 1, int defaultValue = 0)
        {
            var slider = Element<REPOSlider>(text, parent);
            slider.descriptionTMP = slider.gameObject.AddComponent<TextMeshProUGUI>();
            slider.SetDescription(description);
            slider.onValueChanged = onValueChanged;
            slider.min = min;
            slider.max = max;
            slider.SetValue(defaultValue, false);
            return slider;
        }

        public static REPOSlider CreateREPOSlider(string text, string description, Action<int> onOptionChanged, Transform parent, string[] stringOptions, string defaultOption, Vector2 localPosition = default)
        {
            var slider = CreateREPOSlider(text, description, onOptionChanged, parent, localPosition, 0, stringOptions.Length - 1, Array.IndexOf(stringOptions, defaultOption));
            slider.stringOptions = stringOptions;
            return slider;
        }

        /// <summary>A page with the header, the text, and a confirm and a cancel button that both close it.</summary>
        public static void OpenPopup(string header, Color headerColor, string content, Action onLeftClicked, Action onRightClicked = null)
        {
            var page = CreateREPOPopupPage(header, REPOPopupPage.PresetSide.Left);
            page.AddElementToScrollView(p => CreateREPOLabel(content, p).rectTransform);
            foreach (var (text, action) in new[] { ("Confirm", onLeftClicked), ("Cancel", onRightClicked) })
                page.AddElementToScrollView(p => CreateREPOButton(text, () => { page.ClosePage(false); action?.Invoke(); }, p).rectTransform);
            page.OpenPage(false);
        }
    }
}
