namespace RepoPlus;

/// <summary>
/// The mod's languages, in the order of Localization.Order.
/// </summary>
internal enum Language
{
    English,
    Italian,
    Spanish,
    German,
    Russian,
    Chinese
}
