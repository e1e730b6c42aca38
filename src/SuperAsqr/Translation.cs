/*
 * Loads localized text from .lan files. Initialize picks a language from the UI culture only when
 * no SettingsVersion is stored, and otherwise keeps GameState.Language. It then calls
 * LoadSentences, which fills a shared dictionary with one file line per SentenceDefinitions value,
 * in enum order, and reads the credits lines. Sentences always returns the same dictionary
 * instance, so a reload changes what existing holders see. CreditsText returns a new array after
 * each load.
 */
using Cocos2D;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SuperAsqr
{
    public class Translation
    {
        static string[] PCreditsText = null;
		public static string[] CreditsText
		{
			get
			{
				return PCreditsText;
			}
		}


		static readonly Dictionary<SentenceDefinitions, string> PSentences = new Dictionary<SentenceDefinitions, string>();
        public static Dictionary<SentenceDefinitions, string> Sentences
        {
            get
            {
                return PSentences;
            }
        }


        public static void Initialize()
        {
			// Determine Language (use UICulture like in MGlib)
			if (CCUserDefault.SharedUserDefault.GetFloatForKey("SettingsVersion", 0.0f) == 0.0f)
            {
                CultureInfo uicul = CultureInfo.CurrentUICulture;
                // Names such as "de-DE" match. A culture with no match leaves GameState.Language
                // as it was.
                if (uicul.Name.Contains("de-"))
                    GameState.Language = Languages.German;
                else if (uicul.Name.Contains("fr-"))
                    GameState.Language = Languages.French;
                else if (uicul.Name.Contains("it-"))
                    GameState.Language = Languages.Italian;
                else if (uicul.Name.Contains("es-"))
                    GameState.Language = Languages.Spanish;
                else if (uicul.Name.Contains("pt-"))
                    GameState.Language = Languages.Portugese;
                else if (uicul.Name.Contains("tr-"))
                    GameState.Language = Languages.Turkish;
            }
            LoadSentences(GameState.Language);
        }

        public static void LoadSentences(Languages language)
        {
            // Clearing comes first because Dictionary.Add throws on a duplicate key, so a second
            // load would fail.
            PSentences.Clear();
            GameState.Language = language;
            string languageName = Enum.GetName(typeof(Languages), language);
            // The path comes from the enum name, so Languages.German reads
            // Content/Translation/German.lan.
            string fileContent = General.ReadAllFileText("Content/Translation/" + languageName + ".lan");
            // Empty entries are dropped, so blank lines do not shift the line-to-enum pairing.
            // Where NewLine is "\n" alone, a "\r" stays in each line, and the loop strips it.
            string[] lines = fileContent.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            var vals = Enum.GetValues(typeof(SentenceDefinitions));
            // If the file has fewer lines than the enum has values, lines[index] throws
            // IndexOutOfRangeException, and extra lines are ignored. For example, with three
            // values, "A\n\nB\nC" maps to A, B and C.
            for (int index = 0; index < vals.Length; index++)
            {
                // A literal backslash-n written in the file becomes a real line break in the
                // stored sentence.
                PSentences.Add((SentenceDefinitions)vals.GetValue(index), lines[index].Replace("\\n", "\n").Replace("\r", string.Empty));
            }
			// Load Credits
			string creditsName = languageName + "Credits";
			fileContent = General.ReadAllFileText("Content/Translation/" + creditsName + ".lan");
			// Empty entries are kept here, so blank lines in the credits file stay as spacing. Carriage
			// returns are dropped first, as for the sentences.
			PCreditsText = fileContent.Replace("\r", string.Empty).Split(Environment.NewLine.ToCharArray());		
		}


    }
}
