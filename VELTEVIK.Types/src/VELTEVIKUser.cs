using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;
using VELTEVIK.Types.PropertyGridEditors;

namespace VELTEVIK.Types
{
	/// <summary>
	/// Fasst die Informationen zu einem VELTEVIK-Benutzer zusammen
	/// </summary>
	[Serializable()]
	public class VeltevikUser
	{
		#region Localization
		public static string GetLocalizedString(string Key)
		{
			// Keys handled here fall into three kinds. The first kind, CAT_Common, is always
			// handed to the shared localizer. The second kind, ID and SessionId, has the same text
			// in every culture. All other keys get German text when the current culture name
			// starts with "de" and English text otherwise.
			switch (Key)
			{
				case "CAT_Common":
					return GlobalLocalizedStrings.Localize(Key);
				case "ID":
					// The numeric prefixes in these labels fix the order in which entries show in
					// the property grid, which sorts by display name within a category. ID is
					// given 6 so that it comes after Emailaddress, which is 5.
					return "6. ID";
				case "SessionId":
					return "Session ID";
				default:
					if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
						switch (Key)
						{
							case "Name":
								return "1. Anzeigename";
							case "DESC_Name":
								return "Verwenden Sie diesen Namen zur Anzeige in Menüs, Protokollen und Endsystemen.";
							case "Logon":
								return "2. Benutzername";
							case "Password":
								return "3. Passwort";
							case "IsActive":
								return "4. Zugang ist aktiviert";
							case "Emailaddress":
								return "5. Emailadresse";
							case "CAT_Service":
								return "2. Datendienste";
							case "UserService":
								return "1. Benutzerkennung für Abfragen";
							case "DESC_UserService":
								return "Diese Benutzerkennung kann als Platzhalter in Datendienst-Abfragen verwendet werden.";
							case "PermissionGroups":
								return "2. Berechtigungsgruppen für Datendienste";
							case "DESC_PermissionGroups":
								// Both the German and English hints ask for a leading comma, as in
								// ",Admin,", so every group name is enclosed by commas.
								return "Tragen Sie hier kommagetrennt alle Berechtigungsgruppen für diesen Benutzer ein. Verwenden Sie auch ein führendes Komma (z.B. ,Admin,).";
							case "Language":
								return "3. Sprache für Datendienste";
							case "DESC_Language":
								return "Tragen Sie hier den ISO-Code der Sprache des Benutzers ein. Diese wird in Datendiensten für Übersetzungen und Formatierungen genutzt.";
							case "CAT_LastLogon":
								return "3. Letzte Anmeldung";
							case "LastLogon":
								return "1. Datum der letzten Anmeldung";
							case "LastAddress":
								return "2. Adresse der letzten Anmeldung";
						}
					else
						switch (Key)
						{
							case "Name":
								return "1. Displayname";
							case "DESC_Name":
								return "Use this name to display in menus, logs and end systems.";
							case "Logon":
								return "2. Username";
							case "Password":
								return "3. Password";
							case "IsActive":
								return "4. Access is activated";
							case "Emailaddress":
								return "5. E-mail address";
							case "CAT_Service":
								return "2. Data service";
							case "UserService":
								return "1. User ID for queries";
							case "DESC_UserService":
								return "This userid can be used as a placeholder in data service queries.";
							case "PermissionGroups":
								return "2. Permission groups for data services";
							case "DESC_PermissionGroups":
								return "Here you enter all authorization groups for this user separated by comma. Also use a leading comma (e.g. ,Admin,).";
							case "Language":
								return "3. Language for data services";
							case "DESC_Language":
								return "Enter here the ISO code of the user's language. This is used in data services for translations and formatting.";
							case "CAT_LastLogon":
								return "3. Last Login";
							case "LastLogon":
								return "1. Date of last login";
							case "LastAddress":
								return "2. Address of the last login";
					}
					// A key that neither language switch knows leaves the switch here and falls
					// back to the shared localizer below.
					break;
			}
			return GlobalLocalizedStrings.Localize(Key);

		}
		#endregion
		#region Constructors
		/// <summary>
		/// Erstellt eine Instanz dieser Klasseen
		/// </summary>
		public VeltevikUser()
		{
		}
		/// <summary>
		/// Erstellt eine Instanz dieser Klasseen aus der angegebenen Datenreihe.
		/// </summary>
		/// <param name="Row">Eine Datenreihe mit den Informationen zur Benutzerdefinition</param>
		public VeltevikUser(System.Data.DataRow Row)
		{
			// The direct cast throws if user_id is DBNull or not stored as an int.
			this.ID = (int)Row["user_id"];
			this.Name = Row["user_name"].ToVeltevikString();
			this.Logon = Row["user_logon"].ToVeltevikString();
			this.Emailaddress = Row["user_emailaddress"].ToVeltevikString();
			this.UserService = Row["user_veltevik_service"].ToVeltevikString();
			this.PermissionGroups = Row["user_veltevik_permissiongroups"].ToVeltevikString();
			// Only "de" and "en" in any letter case are recognised. For any other value, or an
			// empty one, Language keeps the value it already had, which for a new instance is the
			// enum's default.
			switch (Row["user_language"].ToVeltevikString().ToLower())
			{
				case "de":
					this.Language = UserLanguages.DE;
					break;
				case "en":
					this.Language = UserLanguages.EN;
					break;
			}
			this.LastAddress = Row["user_lastaddress"].ToVeltevikString();
			this.SessionId = Row["user_sessionid"].ToVeltevikString();
			// Only "Y" in any letter case counts as active. Null, empty and every other value
			// leave the user inactive, and this matches Fill, which writes DBNull rather than "N".
			if (Row["user_isactive"].ToVeltevikString().ToUpper() == "Y")
				this.IsActive = true;
			else
				this.IsActive = false;

			// DBNull is checked first because the cast to DateTime would throw on it; when the
			// column is null, LastLogon keeps its default null.
			if (Row["user_lastlogon"] != DBNull.Value)
				this.LastLogon = (DateTime)Row["user_lastlogon"];

		}
		#endregion
		#region Public properties
		/// <summary>
		/// Rief die ID des Benutzers ab.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "ID")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		[ReadOnly(true)]
		public int ID { get; set; }
		/// <summary>
		/// Ruft den Anzeigenamen des Bentuzers ab oder legt ihn fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "Name")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		[LocalizedDescription(typeof(VeltevikUser), "DESC_Name")]
		public string Name { get; set; }
		/// <summary>
		/// Ruft die Anmeldekennung des Bentuzers ab oder legt sie fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "Logon")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		public string Logon { get; set; }
		/// <summary>
		/// Ruft das Passwort des Bentuzers ab oder legt es fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "Password")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		[PasswordPropertyText(true)]
		public string Password { get; set; }
		/// <summary>
		/// Ruft den Text, der anzeigt ob der Benutzer aktiv ist, ab.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "IsActive")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool IsActive { get; set; }
		/// <summary>
		/// Ruft die E-Mail-Adresse des Bentuzers ab oder legt sie fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "Emailaddress")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Common")]
		public string Emailaddress { get; set; }
		/// <summary>
		/// Ruft die Benutzerkennung für Datendienst-Abfragen ab oder legt sie fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "UserService")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Service")]
		[LocalizedDescription(typeof(VeltevikUser), "DESC_UserService")]
		public string UserService { get; set; }
		/// <summary>
		/// Ruft die Berechtigungsgruppen für Datendienste ab oder legt sie fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "PermissionGroups")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Service")]
		[LocalizedDescription(typeof(VeltevikUser), "DESC_PermissionGroups")]
		public string PermissionGroups { get; set; }
		/// <summary>
		/// Ruft die Sprache des VELTEVIK-Benutzers ab oder legt sie fest.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "Language")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_Service")]
		[LocalizedDescription(typeof(VeltevikUser), "DESC_Language")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public UserLanguages Language { get; set; }
		/// <summary>
		/// Ruft des Datum der letzten Anmeldung ab.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "LastLogon")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_LastLogon")]
		[ReadOnly(true)]
		public DateTime? LastLogon { get; set; }
		/// <summary>
		/// Ruft die Adresse der letzten Anmeldung ab
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "LastAddress")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_LastLogon")]
		[ReadOnly(true)]
		public string LastAddress { get; set; }
		/// <summary>
		/// Ruft die letzte Session-Id des Benutzers ab
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikUser), "SessionId")]
		[LocalizedCategory(typeof(VeltevikUser), "CAT_LastLogon")]
		[ReadOnly(true)]
		public string SessionId { get; set; }
		#endregion
		#region Public methods
		/// <summary>
		/// Füllt die angegebene Datenreihe mit den Informationen zum Benutzer aus.
		/// </summary>
		public void Fill(DataRow Row)
		{
			// Fill writes user_password but never user_id, user_lastlogon, user_lastaddress or
			// user_sessionid, so those columns keep what the row already held. The constructor
			// does not read user_password, so Password is null on a loaded user until it is set,
			// and Fill then writes that null.
			Row["user_name"] = Name;
			Row["user_password"] = Password;
			Row["user_logon"] = Logon;
			Row["user_emailaddress"] = Emailaddress;
			Row["user_veltevik_service"] = UserService;
			Row["user_veltevik_permissiongroups"] = PermissionGroups;
			Row["user_language"] = Language.ToVeltevikString();
			// Inactive is stored as DBNull, not as a letter. The constructor reads anything other
			// than "Y" as inactive, so a user written here and read back keeps the same flag.
			if (IsActive)
				Row["user_isactive"] = "Y";
			else
				Row["user_isactive"] = DBNull.Value;

		}
		#endregion
		#region Fake properties
		/// <summary>
		/// Text, der anzeigt ob der Benutzer aktiv ist in der bevorzugten Sprache des Benutzers
		/// </summary>
		[XmlIgnore()]
		[Browsable(false)]
		public string IsActiveName
		{
			get
			{
				if (this.IsActive)
					return GlobalLocalizedStrings.Localize("Yes");
				else
					return GlobalLocalizedStrings.Localize("No");
			}
		}

		/// <summary>
		/// Anzeigename der Sprache in der bevorzugten Sprache des Benutzers
		/// </summary>
		[XmlIgnore()]
		[Browsable(false)]
		public string LanguageName
		{
			get
			{
				// The display text comes from the enum member's description, not from its name.
				return VeltevikUtils.GetEnumDescription(this.Language);
			}
		}
		#endregion
	}
}
