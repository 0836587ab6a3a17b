/*
 * Models the error response sketched below and renders it as text; FileSettings, a two-field
 * record, shares the file. ToFormatedString and GetErrorMessage both walk errors in order, one
 * detail per line, and ContainsErrorReason looks a detail up by its reason.
 */
using System.Collections.Generic;

namespace MelroLor
{
    public class Error
    {

        //common error response:
// 			{
// 				"code":400,
// 				"message":"Short Error info",
// 				"errors":
// 				[
// 					{
// 						"reason":"validateError",
// 						"message":"Validation failed for field \"displayName\". Reason: Too short value. Minimal allowed value is 3 characters.",
// 						"locationType":"body",
// 						"location":"displayName_error"
// 					}
// 				]
// 			}
        public int code { get; set; }
		public string message { get; set; }
		public List<ErrorDetails> errors { get; set; }


		public string ToFormatedString()
        {
			string strError = message;
			if (!(errors is null))
            {
				foreach (var err in errors)
					strError += "\n" + err.message + ": " + err.location;
            }

			return strError;
		}

		/// <summary>
		/// Leaves out the top message and starts from an empty string, so the result begins with a
		/// newline whenever there is at least one detail.
		/// </summary>
		public string GetErrorMessage()
        {
			string strError = "";
			if (!(errors is null))
			{
				foreach (var err in errors)
					strError += "\n" + err.message;
			}

			return strError;
		}

		/// <summary>
		/// The first detail whose reason equals the trimmed argument decides the result. With
		/// errLocation given, it returns whether that detail's location matches; otherwise it
		/// returns true. An empty reason or null errors give false.
		/// </summary>
		public bool ContainsErrorReason(string reason, string errLocation = null)
		{
			if (string.IsNullOrEmpty(reason) || errors is null)
				return false;

			foreach (var err in errors)
			{
				if (err.reason == reason.Trim())
				{
					if (!string.IsNullOrEmpty(errLocation) && err.location != errLocation.Trim())
						return false;
					else
						return true;
				}
			}

			return false;
		}

	}

	public class FileSettings
	{
		public string server_url { get; set; }
		public bool remember_me { get; set; }
	}


	public class ErrorDetails
	{
		public string reason { get; set; }
		public string message { get; set; }
		public string locationType { get; set; }
		public string location { get; set; }
	}
}
