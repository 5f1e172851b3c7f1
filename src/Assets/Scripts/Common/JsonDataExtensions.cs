using System.Collections;
using System.Collections.Generic;
using LitJson;

public static class JsonDataExtensions {

	/// <summary>
	/// ★checkExists
	/// </summary> 
	public static bool Contains(this JsonData json, string key) {
		// A null json throws here, and every getter calls this first.
		return ((IDictionary)json).Contains(key);
	}


	/// <summary>
	/// ★GetString
	/// </summary> 
	public static string GetString(this JsonData json, string key, string def = "", string err = null) {
		// ------------
		// When the key is not in the JSON, return def
		// ------------
		if (!json.Contains(key)) {
			return def;
		}

		try {
			// ------------
			// If the evaluation is successful, return the value
			// ------------
			return json[key].ToString();
		} catch {
			// ------------
			// When an error occurs, return err
			// ------------
			return err;
		}
	}


	/// <summary>
	/// ★GetInt
	/// </summary> 
	public static int GetInt(this JsonData json, string key, int def = 0, int err = int.MaxValue) {
		// ------------
		// When the key is not in the JSON, return def
		// ------------
		if (!json.Contains(key)) {
			return def;
		}

		// A missing key gives def (0), while an unparsable or out-of-range value gives err
		// (int.MaxValue), so the two cases stay apart. For example, "12" gives 12 and 1.5 gives
		// err.
		try {
			// ------------
			// If the evaluation is successful, return the value
			// ------------
			return int.Parse(json[key].ToString());
		} catch {
			// ------------
			// When an error occurs, return err
			// ------------
			return err;
		}
	}


	/// <summary>
	/// ★JsonData[string]>List(of int)
	/// </summary> 
	public static List<int> GetIntArray(this JsonData json, string key, List<int> def = null, List<int> err = null) {
		// ------------
		// When the key is not in the JSON, return def
		// ------------
		if (!json.Contains(key)) {
			// A missing key never returns null; an empty list is created when def is null.
			return def ?? new List<int>();
		}

		var r = new List<int>();

		var array = json[key];
		// Count is read outside the try, so its exceptions reach the caller instead of returning
		// err.
		for (int n = 0; n < array.Count; ++n) {
			// One bad element discards the whole list and returns err, which is null by default.
			try {
				// ------------
				// If the evaluation is successful, return the value
				// ------------
				r.Add(int.Parse(array[n].ToString()));
			} catch {
				// ------------
				// When an exception occurs
				// ------------
				return err;
			}
		}

		return r;
	}


	/// <summary>
	/// ★GetBool
	/// </summary> 
	public static bool GetBool(this JsonData json, string key, bool def = false, bool err = false) {
		// ------------
		// When the key is not in the JSON, return def
		// ------------
		if (!json.Contains(key)) {
			return def;
		}

		// Only the integer 1 is true, so 0 and 2 give false, and a JSON true fails int.Parse and
		// gives err.
		try {
			// ------------
			// If the evaluation is successful, return the result
			// ------------
			return (int.Parse(json[key].ToString()) == 1);
		} catch {
			// ------------
			// When an exception occurs
			// ------------
			return err;
		}
	}
}
