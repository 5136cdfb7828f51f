/*
 * Holds FTP connection and proxy settings and moves them between a DataRow, an XML writer and
 * another instance. LoadFromRow fills defaults for missing values and decodes stored passwords.
 * SaveToRow and SaveToXmlWriter do the reverse: they leave default values out, as null columns or
 * missing elements, and encode passwords with a key made of the user name plus a field suffix.
 * Because the key depends on Username, loading and saving must agree on the user name in effect
 * when a password is encoded.
 */
using System;
using System.IO;

namespace SmarterStats.Config
{
	public class FtpSettingsClass
	{
		public string Server=String.Empty;
		public int Port=21;
		public string Username="Anonymous";
		public int Interval=24;
		public string Password=String.Empty;
		public string Directory=String.Empty;
		public string ProxyType=String.Empty;
		public string ProxyAddress=String.Empty;
		public int ProxyPort=0;
		public string ProxyUsername=String.Empty;
		public string ProxyPassword=String.Empty;
		public bool Enabled=false;
		public bool SupportsResume=true;
		
		public FtpSettingsClass()
		{
			
		}

		/// <summary>
		/// Overwrites every setting field of dest with this instance's values; dest must not be
		/// null.
		/// </summary>
		public void CopyTo(FtpSettingsClass dest) {
			dest.Enabled = this.Enabled;
			dest.Server = this.Server;
			dest.Port = this.Port;
			dest.Username=this.Username;
			dest.Interval=this.Interval;
			dest.Password=this.Password;
			dest.Directory=this.Directory;
			dest.ProxyType=this.ProxyType;
			dest.ProxyAddress=this.ProxyAddress;
			dest.ProxyPort=this.ProxyPort;
			dest.ProxyUsername=this.ProxyUsername;
			dest.ProxyPassword=this.ProxyPassword;
			dest.SupportsResume = this.SupportsResume;
		}

		/// <summary>
		/// Reads a row in the layout SaveToRow writes; Port and Interval fall back to 21 and 24
		/// when the column gives no usable value, and SupportsResume falls back to true.
		/// </summary>
		public void LoadFromRow(System.Data.DataRow row) {
			Enabled=DataHelper.SafeBool(row["Enabled"]);
			Server=DataHelper.SafeString(row["Server"]);
			Port=DataHelper.SafeInt(row["Port"],21);
			Username=DataHelper.SafeString(row["Username"]);
			Interval=DataHelper.SafeInt(row["Interval"],24);
			
			string tempPass = DataHelper.SafeString(row["Password"]);
			if (tempPass.Length == 0) {
				Password = "";
			} else {
				// Decodes with the user name as stored in the row, before the Anonymous
				// substitution below, because SaveToRow blanks an Anonymous user name before
				// encoding; with an empty stored name the key is just the suffix.
				Password=EvbeDex.Common.CryptographyHelper.DecodeFromBase64(0,Username+"Password",tempPass);
			}
            Directory = DataHelper.SafeString(row["Directory"]);

			ProxyType=DataHelper.SafeString(row["ProxyType"]);
			ProxyAddress=DataHelper.SafeString(row["ProxyAddress"]);
			ProxyPort=DataHelper.SafeInt(row["ProxyPort"]);
			ProxyUsername=DataHelper.SafeString(row["ProxyUsername"]);
			tempPass = DataHelper.SafeString(row["ProxyPassword"]);
			if (tempPass.Length == 0) {
				ProxyPassword = String.Empty;
			} else {
				ProxyPassword=EvbeDex.Common.CryptographyHelper.DecodeFromBase64(0,Username+"ProxyPassword",tempPass);
			}
			// An empty user name becomes Anonymous, and an Anonymous login with no password gets
			// the fixed default password, so callers see usable anonymous credentials.
			if (Username.Length==0) {
				Username="Anonymous";
			}
			if (String.Compare(Username,"Anonymous",true) == 0 && Password.Length == 0) {
				Password="my@email.com";
			}
			SupportsResume = DataHelper.SafeBool(row["SupportsResume"],true);
		}

		/// <summary>
		/// Writes one element per non-default setting into the caller's open element; Server and
		/// SupportsResume are always written. Like SaveToRow, it first changes the fields
		/// themselves, so after the call an Anonymous user name reads as empty.
		/// </summary>
		public void SaveToXmlWriter(System.Xml.XmlTextWriter writer) {
			if (String.Compare(Username,"Anonymous",true) == 0) {
				Username = String.Empty;
			}
			if (Username.Length == 0 && String.Compare(Password,"my@email.com",true) == 0) {
				Password = "";
			}
			writer.WriteElementString("Server",Server);
			if (Enabled) { writer.WriteElementString("Enabled",Enabled.ToString()); }
			if (Port!=21) { writer.WriteElementString("Port",Port.ToString()); }
			if (Username!="") { writer.WriteElementString("Username",Username); }
			if (Password!="") { writer.WriteElementString("Password",EvbeDex.Common.CryptographyHelper.EncodeToBase64(0,Username+"Password",Password)); }
			// Directory is written under the element name Path.
			if (Directory!="") { writer.WriteElementString("Path",Directory); }
			if (Interval!=24) { writer.WriteElementString("Interval",Interval.ToString()); }
			if (ProxyType!="") { writer.WriteElementString("ProxyType",ProxyType); }
			if (ProxyAddress!="") { writer.WriteElementString("ProxyAddress",ProxyAddress); }
			if (ProxyPort!=0) { writer.WriteElementString("ProxyPort",ProxyPort.ToString()); }
			if (ProxyUsername!="") { writer.WriteElementString("ProxyUsername",ProxyUsername); }
			if (ProxyPassword!="") { writer.WriteElementString("ProxyPassword",EvbeDex.Common.CryptographyHelper.EncodeToBase64(0,Username+"ProxyPassword",ProxyPassword)); }
			writer.WriteElementString("SupportsResume",SupportsResume.ToString());
		}

		/// <summary>
		/// Mirrors LoadFromRow: Anonymous becomes an empty name and its default password is
		/// dropped, so neither is stored. Port 21 and Interval 24 are stored as DBNull, which
		/// LoadFromRow turns back into the same defaults.
		/// </summary>
		public void SaveToRow(System.Data.DataRow row) {
			if (String.Compare(Username,"Anonymous",true) == 0) {
				Username = String.Empty;
			}
			if (Username.Length == 0 && String.Compare(Password,"my@email.com",true) == 0) {
				Password = "";
			}
			row["Enabled"]=Enabled;
			DataHelper.StoreString(row,"Server",Server,true);
			row["Port"]=(this.Port==21?System.DBNull.Value:(object)this.Port);
			DataHelper.StoreString(row,"Username",Username,true);
			row["Interval"]=(this.Interval==24?System.DBNull.Value:(object)this.Interval);

			string tempPass;
			if (Password.Length == 0) {
				tempPass = String.Empty;
			} else {
				// Encoded after the blanking above, so an anonymous password is keyed by the
				// suffix alone, matching the decode in LoadFromRow.
				tempPass = EvbeDex.Common.CryptographyHelper.EncodeToBase64(0, Username + "Password", Password);
			}

			DataHelper.StoreString(row, "Password", tempPass, true);
			DataHelper.StoreString(row,"Directory",this.Directory,true);
			DataHelper.StoreString(row,"ProxyType",this.ProxyType,true);
			DataHelper.StoreString(row,"ProxyAddress",this.ProxyAddress,true);
			row["ProxyPort"]=(this.ProxyPort==0?System.DBNull.Value:(object)this.ProxyPort);
			DataHelper.StoreString(row,"ProxyUsername",this.ProxyUsername,true);

			if (ProxyPassword.Length == 0) {
				tempPass = String.Empty;
			} else {
				tempPass = EvbeDex.Common.CryptographyHelper.EncodeToBase64(0, Username + "ProxyPassword", ProxyPassword);
			}

			DataHelper.StoreString(row, "ProxyPassword", tempPass, true);
			DataHelper.StoreString(row,"SupportsResume",SupportsResume.ToString());
		}
	}
}
