using System;
using System.Globalization;
using System.Text;

namespace Garvelin.Common
{
    /// <summary>
    /// String cleanups that return an empty string for null or empty input. One strips accent
    /// marks, and the other deletes the characters '-', '/', '(' and ')'.
    /// </summary>
    public static class StringExtensions
    {
 		public static string RemoveDiacritics(this string text) 
	    {
	        if (String.IsNullOrEmpty(text)) {
	            return String.Empty;
	        }
	        // Decomposes accented letters into a base letter plus combining marks, drops the
	        // marks, and recomposes the rest, so "café" becomes "cafe".
	        var normalizedString = text.Normalize(NormalizationForm.FormD);
	        var stringBuilder = new StringBuilder();	 
	        foreach (var c in normalizedString) {
	            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) {
	                stringBuilder.Append(c);
	            }
	        }	 
	        return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
	    }

         public static string RemoveNonAFTNChars(this string text) {
            if (String.IsNullOrEmpty(text)) {
                return String.Empty;
            }
            // Each listed character is removed wherever it occurs, so "AB-12/(3)" becomes "AB123".
            var toRemove = new string[] {"-", "/", "(", ")"};
            var retVal = text;
            foreach (var rem in toRemove)
	    		retVal = retVal.Replace(rem, String.Empty);
         return retVal;
     }   

    }
}
