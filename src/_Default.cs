/*
 * Serves a page that looks up sites and their tanks through a remote data service, which takes raw
 * SQL text with a hash of it and returns a DataSet. On the first plain request, Page_Load runs a
 * chain of checks: service version, database version, application version, required settings,
 * module registration and projection. Each failed check shows div_error, hides div_main and stops
 * the chain. Later, the browser talks to the page only through ASP.NET client callbacks, whose
 * argument prefix picks GetAddresses or GetTank. GetTank chains into GetWeekInterval,
 * GetMapElements and GetCollectFirm, and each appends its own tab-separated section to one reply
 * string.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using WsGESubstitute;
using WebReference;

/// <summary>
/// Implements ICallbackEventHandler so that client script can call the page without a full
/// postback, and IRequiresSessionState because the projection values and site_seq_no are kept in
/// Session between requests.
/// </summary>
public class _Default : System.Web.UI.Page, ICallbackEventHandler, IRequiresSessionState
{
	/// <summary>
	/// Both service proxies are created for every request, but each call goes to just one of them,
	/// chosen by useWsSubstitude.
	/// </summary>
	WebReference.Service_GeoEnvironWse webService = new WebReference.Service_GeoEnvironWse();
	WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();

	/// <summary>
	/// Set only in Page_Load from the UseWsSubstitude app setting, so every service call in the
	/// request uses the same proxy.
	/// </summary>
	private bool useWsSubstitude = false;

	/// <summary>
	/// Row styles used in turn by index parity: row 0 gets record1, row 1 gets record2, row 2 gets
	/// record1 again.
	/// </summary>
	private string[] cssClass = new string[] { "record1", "record2" };

	/// <summary>
	/// Holds the client script call built in Page_Load, so the markup can embed it and start
	/// callbacks.
	/// </summary>
	protected string _callbackstr;

	protected HtmlGenericControl div_error;
	protected TextBox TextBox_Address;
	protected HtmlGenericControl div_connectedTo;
	protected HtmlSelect SelectAddress;
	protected HtmlGenericControl div_main;
	protected HtmlForm form1;

	/// <summary>
	/// Appended to every query before hashing, so the hash sent with a query depends on this value
	/// as well as on the SQL text.
	/// </summary>
	static string secret = "YOUR_SHARED_SECRET";
	/// <summary>
	/// MD5 yields 16 bytes, and each is written as two lowercase hex digits, so the result is
	/// always 32 characters. Non-ASCII characters in the SQL are turned into '?' by the ASCII
	/// encoding before hashing.
	/// </summary>
	private static string GetMd5Hash(string input)                                          //Laves SQLen om til en 32 tegn lang kode (hash-kode)
	{
		MD5 md5Hash = MD5.Create();
		// Convert the input string to a byte array and compute the hash.
		byte[] hashed = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input + secret));
		md5Hash.Dispose();
		// Create a new Stringbuilder to collect the bytes and create a string.
		StringBuilder sb = new StringBuilder();
		// Loop through each byte of the hashed data and format each one as a hexadecimal string.
		for (int i = 0; i < hashed.Length; i++)
			sb.Append(hashed[i].ToString("x2"));
		// Return the hexadecimal string.
		return sb.ToString();
	}

	/// <summary>
	/// Keeps only letters, digits, whitespace and punctuation, then drops the apostrophe. Symbols
	/// such as +, $ or &lt; are removed, while % and _ are punctuation and survive, so they act as
	/// wildcards inside the LIKE pattern in GetAddresses. An empty input returns an empty string.
	/// </summary>
	private string CleanString(string input)
	{
		string output = "";
		for (int i = 0; i < input.Length; i++)
			if (Char.IsLetter(input[i]) || Char.IsNumber(input[i]) || Char.IsWhiteSpace(input[i]) || Char.IsPunctuation(input[i]))
				if (input[i] != Char.Parse("'"))
					output = output + input[i];
		return output;
	}

	/// <summary>
	/// Any failure of the service call ends a normal request with a redirect, because
	/// Response.Redirect ends the response there. During a callback no redirect is made, and the
	/// thrown message reaches the client error handler instead.
	/// </summary>
	private string ConnectedToDB()
	{
		try
		{
			if (useWsSubstitude)
			{
				return wsSubstitute.ConnectedToDB();
			}
			else
			{
				return webService.ConnectedToDB();
			}
		}
		catch
		{
			if (!IsCallback)
			{
				Response.Redirect("~/ServiceNotAvailable.aspx");
			}
			throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
		}
	}



	private string GetWsVersion()
	{
		if (useWsSubstitude)
		{
			return wsSubstitute.GetWsVersion();
		}
		else
		{
			return webService.GetWsVersion();
		}
	}

	/// <summary>
	/// Same failure handling as ConnectedToDB. Every query in this page goes through here, so a
	/// service outage during a callback always surfaces as this one message.
	/// </summary>
	private DataSet GetDataFromService(string sql, string hash)
	{
		try
		{
			if (useWsSubstitude)
			{
				return wsSubstitute.Get(sql, hash);
			}
			else
			{
				return webService.Get(sql, hash);
			}
		}
		catch
		{
			if (!IsCallback)
			{
				Response.Redirect("~/ServiceNotAvailable.aspx");
			}
			throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
		}
	}

	/// <summary>
	/// DBNull and empty strings both print as empty text, so null columns also become &amp;nbsp;,
	/// which keeps the fixed-width cells from collapsing.
	/// </summary>
	private void FillEmptyCells(ref object[] parms)
	{
		for (int i = 0; i < parms.Length; i++)
			if (parms[i].ToString().Length == 0)
				parms[i] = "&nbsp;";
	}

	/// <summary>
	/// Expects at least three values: tank number, tank type and last collect date, as selected in
	/// GetTank. The class is also passed to OnMouseOut, so the script can restore the row's own
	/// style.
	/// </summary>
	private string CreateRecord_Tank(object[] parms, string cssClass)
	{
		FillEmptyCells(ref parms);
		return "<div class=\"" + cssClass + "\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\">" + "<div class=\"recordCell\" style=\"width:80px;\">" + parms[0].ToString() + "</div>" + "<div class=\"recordCell\" style=\"width:150px;\">" + parms[1].ToString() + "</div>" + "<div class=\"recordCell\" style=\"width:70px;\">" + parms[2].ToString() + "</div>" + "<br style=\"clear:both;\" /></div>";
	}

	/// <summary>
	/// Week rows are printed without FillEmptyCells, so an empty week value shows as nothing
	/// between "Uge" and the dash.
	/// </summary>
	private string CreateRecord_Week(object[] parms, string cssClass)
	{
		return "<div class=\"" + cssClass + "\" onmouseover=\"OnMouseOver(this)\" onmouseout=\"OnMouseOut(this, '" + cssClass + "')\">" + "<div class=\"recordCell\" style=\"width:300px;\">Uge " + parms[0].ToString() + " - " + parms[1].ToString() + "</div>" + "<br style=\"clear:both;\" /></div>";
	}

	/// <summary>
	/// Only address and zipTown appear in the marker popup.
	/// </summary>
	private string CreateMapMessage(string site_seq_no, string name, string address, string zipTown)
	{
		return "<table border=\"0\" cellpadding=\"1\" cellspacing=\"1\" style=\"font-family:Verdana; font-size:8pt;\">" +
					"<tr><td style=\"width:200px; padding-left:4px;\">" + address + "</td></tr>" +
					"<tr><td style=\"width:200px; padding-left:4px;\">" + zipTown + "</td></tr>" +
				"</table>";
	}

	/// <summary>
	/// Builds the popup for a tank marker from the first three tank columns of GetTank, which are
	/// already text.
	/// </summary>
	private string CreateMapTankMessage(string tank_seq_no, string type, string last_collect)
	{
		return "<table border=\"0\" cellpadding=\"1\" cellspacing=\"1\" style=\"font-family:Verdana; font-size:8pt;\">" +
					"<tr><td style=\"width:70px;padding-left:4px;font-weight:bold;\">Tanknr.:</td><td style=\"width:100px;padding-left:4px;\">" + tank_seq_no + "</td></tr>" +
					"<tr><td style=\"width:70px;padding-left:4px;font-weight:bold;\">Tanktype:</td><td style=\"width:100px;padding-left:4px;\">" + type + "</td></tr>" +
					"<tr><td style=\"width:70px;padding-left:4px;font-weight:bold;\">Sidst tømt:</td><td style=\"width:100px;padding-left:4px;\">" + last_collect + "</td></tr>" +
				"</table>";
	}

	/// <summary>
	/// Setting 11 is read through GetWebSetting, and the script scheme follows the current request,
	/// so a secure page does not load mixed content.
	/// </summary>
	private void SetGoogleMapsScript() //Hent google maps api nøglen fra web_settings og opret script der indlæser Google Maps
	{
		string apiKey = GetWebSetting("11");
		string script = "<script src='" + (Page.Request.IsSecureConnection ? "https" : "http") + "://maps.google.com/maps?file=api&amp;v=2&amp;key=" + apiKey + "' type='text/javascript'></script>";
		Page.ClientScript.RegisterClientScriptBlock(GetType(), "googleSource", script);
	}

	/// <summary>
	/// Packs major.minor.patch into one comparable number, for example "1.1.3" gives 1*1000000 +
	/// 1*1000 + 3 = 1001003. It needs at least three parts, and each minor or patch value must stay
	/// below 1000 for the ordering to hold.
	/// </summary>
	private int GetVersionAsInt(string strVersion)
	{
		string[] versionNumbers = strVersion.Split('.');
		return int.Parse(versionNumbers[0]) * 1000000 + int.Parse(versionNumbers[1]) * 1000 + int.Parse(versionNumbers[2]);
	}


	/// <summary>
	/// Takes the first entry read from the file and returns its second space-separated word, so a
	/// first line "Version 2.3.1" yields "2.3.1".
	/// </summary>
	private string GetApplVersionNumber()											//Læs applikationens versionsnummer fra "Version.txt"
	{
		TextFromToFile.TextFromFile tFileFromFile = new TextFromToFile.TextFromFile(this.Page, "");
		ArrayList arrApplVersion = tFileFromFile.GetTextFromFileAsArray("Version.txt", false);
		string versionNumber = arrApplVersion[0].ToString();
		return versionNumber.Split(' ')[1];
	}



	/// <summary>
	/// If the version call throws, the "1.0.0" default stands and gives 1001000, which is below
	/// 1001003 for "1.1.3", so an unreachable service fails this check.
	/// </summary>
	private bool IsWsVersionOK(string neededVersion)
	{
		string actualVersion = "1.0.0";
		try
		{
			actualVersion = GetWsVersion();
		}
		catch
		{
		}

		int neededVersionInt = GetVersionAsInt(neededVersion);
		int actualVersionInt = GetVersionAsInt(actualVersion);

		if (actualVersionInt < neededVersionInt)
		{
			div_error.InnerHtml = "ERROR:<br />Web service versionen er forældet!<br />Denne version af sitet skal bruge en web service med versionsnummer " + neededVersion + " eller nyere.";
			div_error.Attributes.Add("style", "display:block;");
			div_main.Attributes.Add("style", "display:none;");
			return false;
		}
		return true;
	}





	/// <summary>
	/// Always returns four ints. Missing parts stay 0 and parts past the fourth are ignored, so
	/// "8.4.1" becomes [8,4,1,0].
	/// </summary>
	private int[] GetDBVersionAsIntArray(string dbVersion)
	{
		int[] intVersions = new int[4];
		string[] stringVersions = dbVersion.Split('.');
		int len = stringVersions.Length;
		if (len > 4)
			len = 4;
		for (int x = 0; x < len; x++)
		{
			intVersions[x] = int.Parse(stringVersions[x]);
		}
		return intVersions;
	}

	private bool IsCurrentDBVersionSufficient(string currentDBVersion, string requiredDBVersion)
	{
		int[] requiredVersion = GetDBVersionAsIntArray(requiredDBVersion);
		int[] currentVersion = GetDBVersionAsIntArray(currentDBVersion);

		for (int x = 0; x < 4; x++)
		{
			if (requiredVersion[x] != currentVersion[x])
			{
				if (requiredVersion[x] > currentVersion[x])
				{
					return false;
				}
				if (requiredVersion[x] < currentVersion[x])
				{
					return true;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Reads the first row of programsetup for databasever. An empty result throws here, and the
	/// exception is not caught on this path.
	/// </summary>
	private bool IsDBVersionOK(string neededVersion)
	{
		string sql = "SELECT programsetup.value FROM programsetup WHERE programsetup.parm = 'databasever'";
		DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
		object[] objs = ds.Tables[0].Rows[0].ItemArray;
		string currentDBVersion = objs[0].ToString();

		if (!IsCurrentDBVersionSufficient(currentDBVersion, neededVersion))
		{
			div_error.InnerHtml = "ERROR:<br />Databaseversionen er forældet!<br />Den nuværende databaseversion er " + currentDBVersion + "<br />Denne version af sitet skal bruge en database med versionsnummer " + neededVersion + " eller nyere.";
			div_error.Attributes.Add("style", "display:block;");
			div_main.Attributes.Add("style", "display:none;");
			return false;
		}
		return true;
	}




	/// <summary>
	/// The service calls below hash each query, just as every other query in this page does.
	/// </summary>
	private bool IsApplVersionOK(string applId)
	{
		string appl_id = applId;
		string versionNumber = GetApplVersionNumber();

		// Yields '0' when a row for this application id and version exists in the expired table,
		// and '1' otherwise. A version is therefore blocked only when it is listed.
		string sql = "SELECT COALESCE((SELECT '0' FROM geo_ext_appl_version_expired WHERE appl_id = '" + appl_id + "' AND version_number = '" + versionNumber + "'), '1')";
		if (GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString().Equals("0"))
		{
			div_error.InnerHtml = "ERROR:<br />Denne version (" + versionNumber + ") af sitet er forældet og skal opgraderes!";
			div_error.Attributes.Add("style", "display:block;");
			div_main.Attributes.Add("style", "display:none;");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Any of settings 01 to 15 for SEPTIK that has a NULL value is listed by name, in code order,
	/// and the page is blocked until all are set.
	/// </summary>
	private bool IsSettingsOK()
	{
		string sql = "SELECT settings_name FROM web_settings WHERE module_code = 'SEPTIK' AND settings_value IS NULL AND settings_code IN ('01', '02', '03', '04', '05', '06', '07', '08', '09', '10', '11', '12', '13', '14', '15') ORDER BY settings_code";
		DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

		if (ds.Tables[0].Rows.Count > 0)
		{
			string errSettingList = "";
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				errSettingList = errSettingList + " * " + ds.Tables[0].Rows[i].ItemArray[0].ToString() + "<br />";
			}
			div_error.InnerHtml = "ERROR:<br />Følgende opsætningsparametre er ikke defineret:<br />" + errSettingList;
			div_error.Attributes.Add("style", "display:block;");
			div_main.Attributes.Add("style", "display:none;");
			return false;
		}

		return true;
	}



	/// <summary>
	/// Returns the first row's value. It throws if the code has no row, and it gives an empty
	/// string when the value is NULL.
	/// </summary>
	private string GetWebSetting(string settings_code)
	{
		string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'SEPTIK' AND settings_code = '" + settings_code + "'";
		return GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
	}


	/// <summary>
	/// Any parse failure, missing row or other exception counts as not registered, so Page_Load
	/// redirects.
	/// </summary>
	private bool IsModuleRegistered()
	{
		string modul_code = "tmnsep";
		int decryptionKey = 8483;

		try
		{
			string sql = "SELECT increment.last_used, app_modules.app_key FROM increment, app_modules WHERE increment.table_name = 'SOURCE' AND app_modules.app_module = '" + modul_code + "'";
			DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
			if (ds.Tables[0].Rows.Count == 0)
			{
				return false;
			}
			object[] objs = ds.Tables[0].Rows[0].ItemArray;
			// The stored key must have exactly four characters before it is compared with a
			// four-digit number.
			if (objs[1].ToString().Length != 4)
			{
				return false;
			}
			int lastUsedSourceId = int.Parse(objs[0].ToString());
			int moduleKey = int.Parse(objs[1].ToString());

			// Derives a number from the last used SOURCE id and compares its last four digits with
			// the stored key. The number needs at least four digits, or Substring throws and the
			// catch returns false.
			string decryptedNumber = ((421105 + (lastUsedSourceId * lastUsedSourceId)) - decryptionKey).ToString();
			int lastFourDigits = int.Parse(decryptedNumber.Substring(decryptedNumber.Length - 4));
			if (lastFourDigits != moduleKey)
			{
				return false;
			}
			return true;
		}
		catch
		{
			return false;
		}
	}



	/// <summary>
	/// Spaces, commas and dashes are removed and the value is upper-cased, so "UTM zone 32 EUREF
	/// 89" becomes UTMZONE32EUREF89 and maps to zone 32. For geo the zone stays 0.
	/// </summary>
	private bool SetMapSheetTypeOfProjection() // Hent typeOfProjection fra web_settings og returner true hvis den er gyldig. returner false hvis den ikke er gyldig, vis fejlmeddelelse på siden
	{
		string strTypeOfProjection = GetWebSetting("12").Replace(" ", "").Replace(",", "").Replace("-", "").ToUpper();
		if (strTypeOfProjection == null || (!strTypeOfProjection.Equals("UTM32") && !strTypeOfProjection.Equals("UTM33") && !strTypeOfProjection.Equals("GEO") && !strTypeOfProjection.Equals("UTMZONE32EUREF89") && !strTypeOfProjection.Equals("UTMZONE33EUREF89")))
		{
			div_error.InnerHtml = "ERROR:<br />MapSheetTypeOfProjection ikke sat til en valid værdi!<br />MapSheetTypeOfProjection skal enten have værdien \"utm32\", \"utm33\", \"geo\", \"UTM zone 32 EUREF 89\" eller \"UTM zone 33 EUREF 89\".";
			div_error.Attributes.Add("style", "display:block;");
			div_main.Attributes.Add("style", "display:none;");
			return false;
		}
		int intZone = 0;
		if (strTypeOfProjection.Equals("UTM32") || strTypeOfProjection.Equals("UTMZONE32EUREF89"))
		{
			intZone = 32;
		}
		else if (strTypeOfProjection.Equals("UTM33") || strTypeOfProjection.Equals("UTMZONE33EUREF89"))
		{
			intZone = 33;
		}
		// The raw setting, not the normalized one, is stored because the queries compare it with
		// mapsheet.type_of_projection. GetAddresses and GetMapElements read both Session values,
		// so this must run before any callback.
		Session["MapSheetTypeOfProjection"] = GetWebSetting("12");
		Session["MapSheetTypeOfProjectionZone"] = intZone.ToString();
		return true;
	}

	/// <summary>
	/// The page title changes only when the setting equals "b". Otherwise the title set in markup
	/// stays.
	/// </summary>
	private void SetTopImage()
	{
		string captionText = GetWebSetting(WebSettings.SEPTIK.Image);
		if (captionText == "b")
		{
			this.Title = "GeoEnviron WEB - Tømning af bundfældningstanke";
		}
	}

	/// <summary>
	/// The proxy choice and the callback reference are set on every request, callbacks included.
	/// The checks run only on the first plain load.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
		{
			useWsSubstitude = true;
		}
		else
		{
			webService.SetPolicy("Signing");
		}

		// The browser calls back with an argument in "Command" and gets the reply in
		// CallBackHandler, or in OnError when the server throws.
		_callbackstr = Page.ClientScript.GetCallbackEventReference(this, "Command", "CallBackHandler", "context", "OnError", false); // CallbackString - Med denne metode og denne ovenstående linje kode kaldes server siden
		// The order matters: GetWebSetting needs the settings checked first, and
		// SetGoogleMapsScript and ConnectedToDB run only after all checks pass.
		if (!IsPostBack && !IsCallback)
		{
			if (!IsWsVersionOK("1.1.3"))
			{
				return;
			}
			if (!IsDBVersionOK("8.4.1"))
			{
				return;
			}
			if (!IsApplVersionOK("web_Septic"))
			{
				return;
			}
			if (!IsSettingsOK())
			{
				return;
			}
			// Unlike the other checks, a missing registration leaves the page by redirect instead
			// of showing div_error.
			if (!IsModuleRegistered())
			{
				Response.Redirect("~/ModuleNotRegistered.aspx");
				return;
			}

			if (!SetMapSheetTypeOfProjection())
			{
				return;
			}

			SetGoogleMapsScript();

			div_connectedTo.InnerText = ConnectedToDB();

			SetTopImage();
		}
	}

	protected string _eventArgument = "";

	/// <summary>
	/// ASP.NET calls this before GetCallbackResult, so the argument is kept in a field for the
	/// later call.
	/// </summary>
	void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
	{
		_eventArgument = eventArgument;
	}

	/// <summary>
	/// The command is chosen by prefix and the rest is passed on, so "GetTank:123" calls
	/// GetTank("123"). An unknown prefix returns "Error in callback".
	/// </summary>
	string ICallbackEventHandler.GetCallbackResult()
	{
		string strResult = "Error in callback";
		if (_eventArgument.StartsWith("GetCallBackTest:"))
		{
			return GetCallBackTest();
		}
		else if (_eventArgument.StartsWith("GetAddresses:"))
		{
			return GetAddresses(_eventArgument.Substring("GetAddresses:".Length));
		}
		else if (_eventArgument.StartsWith("GetTank:"))
		{
			return GetTank(_eventArgument.Substring("GetTank:".Length));
		}
		return strResult;
	}

	private string GetCallBackTest()
	{
		return "Succes";
	}

	/// <summary>
	/// Returns the row count first, followed by a tab-separated site id and address label for each
	/// row, so two hits give "2\tid\tlabel\tid\tlabel". At most 50 rows are returned.
	/// </summary>
	private string GetAddresses(string searchStr)
	{
		try
		{
			// Only sites that have a mapsheet in the current projection and a tank with
			// collect_system 'j' match.
			string searchStr_cleaned = CleanString(searchStr);
			string typeOfProjection = Session["MapSheetTypeOfProjection"].ToString();
			string sql = "SELECT TOP 50 site.site_seq_no, site.site_address + ', ' + site.postal_codes_id + ' ' + " +
								 "(SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) " +
									 "FROM site " +
									 "JOIN x_site_mapsheet map ON map.site_seq_no = site.site_seq_no AND map.coor_no = 0 " +
									 "JOIN mapsheet maps ON maps.mapsheet_id = map.mapsheet_id " +
										 "AND maps.type_of_projection = '" + typeOfProjection + "' " +
									 "JOIN opc_status stat ON stat.site_seq_no = site.site_seq_no " +
									 "WHERE site.site_address + ', ' + site.postal_codes_id + ' ' + " +
											 "(SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) " +
										 "like '%" + searchStr_cleaned + "%' " +
									"AND EXISTS (SELECT * FROM opc_tank tank " +
														"JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no " +
														"WHERE tank.site_seq_no = site.site_seq_no " +
															"AND sys.collect_system = 'j') " +
									 "ORDER BY site.postal_codes_id, site.site_address";

			DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
			string retValue = ds.Tables[0].Rows.Count.ToString();
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				object[] objs = ds.Tables[0].Rows[i].ItemArray;
				retValue = retValue + "\t" + objs[0].ToString() + "\t" + objs[1].ToString();
			}
			return retValue;
		}
		catch (Exception mess)
		{
			throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
		}
	}

	/// <summary>
	/// The reply has three tab-separated parts: tank rows as HTML, route weeks as HTML, and the
	/// marker list followed by the collect firm fields.
	/// </summary>
	private string GetTank(string site_seq_no)
	{
		// Stored before validation, so even a rejected value is kept in Session.
		Session["site_seq_no"] = site_seq_no;
		try
		{
			long siteNumber;
			// Only text that parses as a long reaches the SQL in this and the following methods.
			// Anything else fails before any query is run.
			if (!long.TryParse(site_seq_no, out siteNumber))
			{
				throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
			}

			string sql = "SELECT tank.tank_seq_no, " +
										"COALESCE((SELECT opc_tank_type.tank_type_name FROM opc_tank_type WHERE opc_tank_type.tank_type = tank.type_settling_tank), '(Ikke oplyst)'), " +
										"COALESCE(CONVERT(VARCHAR(10), (SELECT max(last_collect) FROM opc_collect_firm WHERE opc_collect_firm.tank_seq_no = tank.tank_seq_no) , 105), 'Aldrig') last_collect, " +
										"x_coor, " +
										"y_coor " +
									"FROM opc_tank tank " +
									"JOIN opc_collect_system sys ON sys.tank_seq_no = tank.tank_seq_no " +
									"WHERE sys.collect_system = 'j' " +
										"AND tank.site_seq_no = " + site_seq_no;

			DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
			StringBuilder strBuilder = new StringBuilder();
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				object[] objs = ds.Tables[0].Rows[i].ItemArray;
				strBuilder.Append(CreateRecord_Tank(objs, cssClass[i % 2]));
			}
			// Style 105 formats the last collect date as dd-mm-yyyy. A tank never collected shows
			// "Aldrig".
			return strBuilder.ToString() + "\t" + GetWeekInterval(site_seq_no, ds);
		}
		catch (Exception mess)
		{
			throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
		}
	}

	/// <summary>
	/// The tank DataSet is passed through unchanged, so GetMapElements can add tank markers without
	/// querying again.
	/// </summary>
	private string GetWeekInterval(string site_seq_no, DataSet tankDataSet)
	{
		try
		{
			string sql = "SELECT r.week_begin, r.week_end FROM ind_district_route r WHERE r.route_seq_no IN (SELECT e.route_seq_no FROM ind_district_route_element e WHERE e.site_seq_no = " + site_seq_no + ") ORDER BY r.week_begin, r.week_end";

			DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));
			StringBuilder strBuilder = new StringBuilder();
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				object[] objs = ds.Tables[0].Rows[i].ItemArray;
				strBuilder.Append(CreateRecord_Week(objs, cssClass[i % 2]));
			}
			return strBuilder.ToString() + "\t" + GetMapElements(site_seq_no, tankDataSet);
		}
		catch (Exception mess)
		{
			throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
		}
	}

	/// <summary>
	/// Each marker is "$id£x£y£html£kind", with kind 0 for the site and 1 for a tank, and the list
	/// is prefixed by the marker count.
	/// </summary>
	private string GetMapElements(string site_seq_no, DataSet tankDataSet)
	{
		try
		{
			// If any tank lacks x_coor, no tank markers are drawn and the count is 1, just the
			// site. With three located tanks it is 4.
			bool showTankMarkers = true;
			int tankCount = tankDataSet.Tables[0].Rows.Count;
			for (int i = 0; i < tankDataSet.Tables[0].Rows.Count; i++)
			{
				if (tankDataSet.Tables[0].Rows[i].ItemArray[3].ToString().Length == 0)
				{
					showTankMarkers = false;
					break;
				}
			}
			StringBuilder strBuilder = new StringBuilder();
			if (showTankMarkers)
			{
				// The count assumes one site row. The site query may return none, and then the
				// count can exceed the markers sent.
				strBuilder.Append((1 + tankCount).ToString());
			}
			else
			{
				strBuilder.Append("1");
			}

			string strMapSheetProj = Session["MapSheetTypeOfProjection"].ToString();
			string strMapSheetZone = Session["MapSheetTypeOfProjectionZone"].ToString();

			ConvertGPS.GPS gps = new ConvertGPS.GPS();

			string sql = "SELECT site.site_seq_no, x_site_mapsheet.x_coor, x_site_mapsheet.y_coor, site.site_name, site.site_address, site.postal_codes_id, " +
										"(SELECT postal_codes_name FROM postal_codes WHERE postal_codes_id = site.postal_codes_id) " +
									"FROM site " +
									"JOIN x_site_mapsheet ON site.site_seq_no = x_site_mapsheet.site_seq_no AND x_site_mapsheet.coor_no = 0 " +
									"JOIN mapsheet ON mapsheet.mapsheet_id = x_site_mapsheet.mapsheet_id AND mapsheet.type_of_projection = '" + strMapSheetProj + "' " +
									"WHERE site.site_seq_no = " + site_seq_no;

			DataSet commonDataSet = GetDataFromService(sql, GetMd5Hash(sql));

			for (int i = 0; i < commonDataSet.Tables[0].Rows.Count; i++)
			{
				object[] objs = commonDataSet.Tables[0].Rows[i].ItemArray;
				// Outside the geo projection, the stored UTM east and north are converted with the
				// session zone, and the converted longitude and latitude replace the stored
				// values.
				if (!strMapSheetProj.Equals("geo", StringComparison.OrdinalIgnoreCase))
				{
					double utmEastM = double.Parse(objs[1].ToString());
					double utmNorthM = double.Parse(objs[2].ToString());
					ConvertGPS.LatLng pVal = gps.ToLatLng(new ConvertGPS.UTM(utmNorthM, utmEastM, int.Parse(strMapSheetZone), ConvertGPS.UTMLat.Default));
					objs[1] = pVal.Longitude.ToString();
					objs[2] = pVal.Latitude.ToString();
				}

				// Commas are turned into dots, so a decimal comma from the culture does not reach
				// the client as "12,5".
				strBuilder.Append("$" +
							objs[0].ToString() + "£" +
							objs[1].ToString().Replace(",", ".") + "£" +
							objs[2].ToString().Replace(",", ".") + "£" +
							CreateMapMessage(objs[0].ToString(), objs[3].ToString(), objs[4].ToString(), objs[5].ToString() + " " + objs[6].ToString()) + "£0");
			}

			// Tank columns 3 and 4 hold x_coor and y_coor from the GetTank query, converted the
			// same way as the site's.
			if (showTankMarkers)
			{
				for (int i = 0; i < tankDataSet.Tables[0].Rows.Count; i++)
				{
					object[] objs = tankDataSet.Tables[0].Rows[i].ItemArray;
					if (!strMapSheetProj.Equals("geo", StringComparison.OrdinalIgnoreCase))
					{
						double utmEastM = double.Parse(objs[3].ToString());
						double utmNorthM = double.Parse(objs[4].ToString());
						ConvertGPS.LatLng pVal = gps.ToLatLng(new ConvertGPS.UTM(utmNorthM, utmEastM, int.Parse(strMapSheetZone), ConvertGPS.UTMLat.Default));
						objs[3] = pVal.Longitude.ToString();
						objs[4] = pVal.Latitude.ToString();
					}

					strBuilder.Append("$" +
							objs[0].ToString() + "£" +
							objs[3].ToString().Replace(",", ".") + "£" +
							objs[4].ToString().Replace(",", ".") + "£" +
							CreateMapTankMessage(objs[0].ToString(), objs[1].ToString(), objs[2].ToString()) + "£1");
				}
			}

			// The collect firm fields follow straight after the last marker, each with its own
			// leading tab.
			return strBuilder.ToString() + GetCollectFirm(site_seq_no);
		}
		catch (Exception mess)
		{
			throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
		}
	}

	/// <summary>
	/// Yields five tab-prefixed fields: name, address, postal code with town, phone and e-mail.
	/// </summary>
	private string GetCollectFirm(string site_seq_no)
	{
		try
		{
			string sql = "SELECT a.address_name, a.addr, a.postal_codes_id + ' ' + (SELECT p.postal_codes_name FROM postal_codes p WHERE p.postal_codes_id = a.postal_codes_id), a.phone_no, a.e_mail_addr " +
									"FROM addresses a " +
									"WHERE a.address_seq_no = (SELECT d.address_seq_no FROM ind_district d WHERE d.code = (SELECT o.district_code FROM opc_status o WHERE o.site_seq_no = " + site_seq_no + "))";

			DataTable dataTable = GetDataFromService(sql, GetMd5Hash(sql)).Tables[0];
			if (dataTable.Rows.Count == 0)
			{
				// Five empty fields keep the field count the same when the site has no district
				// firm.
				return "\t\t\t\t\t";
			}
			object[] objs = dataTable.Rows[0].ItemArray;
			StringBuilder strBuilder = new StringBuilder();
			for (int i = 0; i < objs.Length; i++)
				strBuilder.Append("\t" + objs[i].ToString());
			return strBuilder.ToString();
		}
		catch (Exception mess)
		{
			throw new ArgumentException("Der opstod desværre en fejl!\nPrøv venligst at indlæse siden igen.");
		}
	}
}
