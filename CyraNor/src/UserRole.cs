using System.Xml.Serialization;

namespace CyraNor {
	/// <summary>
	/// Trida reprezentujici uzivatelsku roli nebo typ uzivatelskeho opravneni.
	/// </summary>
	public class UserRole {

		public RoleName RoleName { get; set; }

		/// <summary>
		/// Pamatuje si, zda daný typ opravnění je přiřazen konkrétnímu uživateli.
		/// </summary>
		public bool InRole { get; set; }
	}
}
