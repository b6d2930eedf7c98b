namespace Oblatix.CyveTor.Shared.TranslationServices
{
    public interface ITranslation
    {
        /// <summary>
        /// The text of a translation key in the display language.
        /// </summary>
        string Translate(string key);
    }
}
