/*
 * Wraps a language type and reads its display name from the resources, under the enum name
 * prefixed with "LanguageType".
 */
using System;
using System.Text;

namespace CyraNor {
    public class Language {

        public LanguageType Type { get; private set; }

		public Language(LanguageType Type) {
			this.Type = Type;
		}
        public string Name {
            get {
                return Properties.Resources.ResourceManager.GetString("LanguageType"+Type.ToString());
            }
        }
    }
}
