/*
 * Lists seven languages, with English as the zero default.
 */
namespace SuperAsqr
{
    public enum Languages
    {
        English,
        German,
        French,
        Italian,
        Spanish,
        Portugese,
        Turkish
    }
}
