/*
 * Posts a registration id with the device's locale, OS version and timezone to "user/regid"; it
 * defines no parser, so callers get nothing back beyond the base class.
 */
using System.Collections.Generic;

public class UserRegidConnection : ApiConnectionBase {
	public UserRegidConnection (string regid) {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add("regid", regid);
		propertyPairs.Add("locale", Util.getLocale());
		propertyPairs.Add("os_version", Util.getOSVersion());
		propertyPairs.Add("timezone", Util.getTimezone());
		ApiRequest ("user/regid", "POST", propertyPairs, "UserRegidConnection", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
}
