/*
 * Parses localised store price strings into a numeric amount, the currency text and an ISO
 * currency code. SimpleConverter and Convert strip everything except digits, dots and commas, then
 * trim separators from both ends. Convert then uses the position of the separator to decide
 * whether the last one or two digits are decimals. CurrencyConvert keeps the non-numeric part, and
 * CurrencyCodeConverter matches that kind of text against an ordered list of symbols and codes.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class PriceConverter : MonoBehaviour {
	
	/// <summary>
	/// Shared pattern holder. Every method assigns it before use, so no value carries over between
	/// calls.
	/// </summary>
	private static string reg;

	/// <summary>
	/// Example: "US$ 9.99" becomes "9.99", and "1.234,50 €" becomes "1.234,50". The trims stop at
	/// one character, so "." on its own stays ".".
	/// </summary>
	public static string SimpleConverter (string product) {
		string newString = product;
		reg = @"[^0-9.,]";
		newString = Regex.Replace (newString, reg, string.Empty);

		int tempNumber = 0;

		while(true){
			// Drops trailing dots and commas one at a time. After the regex only digits and
			// separators remain, so any character that fails to parse as a digit is a separator.
			if(newString.Length > 1 && !int.TryParse(string.Empty+newString[newString.Length-1], out tempNumber)){
				newString = newString.Remove(newString.Length-1, 1);
			}
			else{
				break;
			}
		}

		while(true){
			if(newString.Length > 1 && !int.TryParse(string.Empty+newString[0], out tempNumber)){
				newString = newString.Remove(0, 1);
			}
			else{
				break;
			}
		}

		return newString;
	}

	/// <summary>
	/// Returns 0 when no digits remain, and also when the digits overflow an int, because
	/// int.TryParse then leaves 0.
	/// </summary>
	public static float Convert (string product) {
		string newString = product;
		reg = @"[^0-9.,]";
		newString = Regex.Replace (newString, reg, string.Empty);

		int tempNumber = 0;

		while(true){
			if(newString.Length > 1 && !int.TryParse(string.Empty+newString[newString.Length-1], out tempNumber)){
				newString = newString.Remove(newString.Length-1, 1);
			}
			else{
				break;
			}
		}

		while(true){
			if(newString.Length > 1 && !int.TryParse(string.Empty+newString[0], out tempNumber)){
				newString = newString.Remove(0, 1);
			}
			else{
				break;
			}
		}

		float f = 0;

		// A separator third from the end means two decimals, whichever separator it is. Example:
		// "1,234.56" becomes 123456 / 100 = 1234.56.
		if(newString.Length >= 4){
			if(newString[newString.Length-3] == '.' || newString[newString.Length-3] == ','){
				reg = @"[^0-9]";
				newString = Regex.Replace (newString, reg, string.Empty);
				int tempNumber2 = 0;
				int.TryParse(newString, out tempNumber2);
				f = tempNumber2/100f;
				return f;
			}
		}

		// A separator second from the end means one decimal. Example: "12,5" becomes 125 / 10 =
		// 12.5.
		if(newString.Length >= 3){
			if(newString[newString.Length-2] == '.' || newString[newString.Length-2] == ','){
				reg = @"[^0-9]";
				newString = Regex.Replace (newString, reg, string.Empty);
				int tempNumber3 = 0;
				int.TryParse(newString, out tempNumber3);
				f = tempNumber3/10f;
				return f;
			}
		}

		// Any other layout is read as a whole number with the separators removed, so "1.234" gives
		// 1234.
		reg = @"[^0-9]";
		newString = Regex.Replace (newString, reg, string.Empty);
		int helpNumber = 0;
		int.TryParse(newString, out helpNumber);
		f = helpNumber;

		return f;
	}

	/// <summary>
	/// Removes digits, dots, commas and question marks to leave the currency text. Example:
	/// "US$9.99" gives "US$".
	/// </summary>
	public static string CurrencyConvert(string product){
		string newString = product;
		reg = @"\d";
		newString = Regex.Replace (newString, reg, string.Empty);
		newString = newString.Replace (".", string.Empty);
		newString = newString.Replace (",", string.Empty);
		newString = newString.Replace (' ', '\0');
		newString = newString.Replace ("?", string.Empty);			

		return newString;
	}

	/// <summary>
	/// The first matching test wins, so order matters: the prefixed dollar forms come before the
	/// plain $ test, and "Bs." is tested before "Bs". The bare "R" test mapped to ZAR stays last
	/// because many earlier patterns contain R. Returns null when nothing matches.
	/// </summary>
	public static string CurrencyCodeConverter(string currency){		

		if(currency.Contains(string.Empty+'\u20ac')){
			return	"EUR";
		}
		else if(currency.Contains(@"MX") && currency.Contains(string.Empty+'$')){
			return "MXN";
		}
		else if(currency.Contains(@"AR") && currency.Contains(string.Empty+'$')){
			return "ARS";
		}
		else if(currency.Contains(@"R") && currency.Contains(string.Empty+'$')){
			return "BRL";
		}
		else if(currency.Contains(@"NZ") && currency.Contains(string.Empty+'$')){
			return "NZD";
		}
		else if(currency.Contains(@"AU") && currency.Contains(string.Empty+'$')){
			return "AUD";
		}
		else if(currency.Contains(@"CA") && currency.Contains(string.Empty+'$')){
			return "CAD";
		}
		else if(currency.Contains(@"US") && currency.Contains(string.Empty+'$')){
			return "USD";
		}
		else if(currency.Contains(@"USD")){
			return "USD";
		}
		else if(currency.Contains(@"A") && currency.Contains(string.Empty+'$')){
			return "AUD";
		}
		else if(currency.Contains(@"NT") && currency.Contains(string.Empty+'$')){
			return "TWD";
		}
		else if(currency.Contains(string.Empty+'$')){
			return "USD";
		}
		else if(currency.Contains(string.Empty + '\u0440' + '\u0443' + '\u0431')){
			return "RUB";
		}
		else if(currency.Contains(string.Empty+'\u00a3')){
			return "GBP";
		}
		else if(currency.Contains(string.Empty+'\u20a9')){
			return "KRW";
		}
		else if(currency.Contains(string.Empty + '\u00a5')){
			return "JPY";
		}
		else if(currency.Contains(string.Empty + '\uffe5')){
			return "JPY";
		}
		else if(currency.Contains(@"Php")){
			return "PHP";
		}
		else if(currency.Contains(@"Rp")){
			return "IDR";
		}
		else if(currency.Contains(@"CRC")){
			return "CRC";
		}
		else if(currency.Contains(@"PEN")){
			return "PEN";
		}
		else if(currency.Contains(@"MYR")){
			return "MYR";
		}
		else if(currency.Contains(@"CLP")){
			return "CLP";
		}
		else if(currency.Contains(@"COP")){
			return "COP";
		}
		else if(currency.Contains(string.Empty + '\u20b4')){
			return "UAH";
		}
		else if(currency.Contains(string.Empty + '\u0e3f')){
			return "THB";
		}
		else if(currency.Contains(string.Empty + 'B' + 's' + ".")){
			return "VEF";
		}
		else if(currency.Contains(string.Empty + 'B' + 's')){
			return "BOB";
		}
		else if(currency.Contains(string.Empty+'z' + '\u0142')){
			return "PLN";
		}
		else if(currency.Contains("IDR")) {
            return "IDR";


        } else if (currency.Contains(string.Empty + 'S' + '/' + '.')) {
            return "PEN";



        } else if (currency.Contains("Rs")) {
            return "INR";


        } else if (currency.Contains("RM")) {
            return "MYR";


        } else if (currency.Contains("SAR")) {
            return "SAR";


        } else if (currency.Contains("THB")) {
            return "THB";


        } else if (currency.Contains("AUD")) {
            return "AUD";



        } else if (currency.Contains("BOB")) {
            return "BOB";


        } else if (currency.Contains("BGN")) {
            return "BGN";


        } else if (currency.Contains("CAD")) {
            return "CAD";


        } else if (currency.Contains("CZK")) {
            return "CZK";


        } else if (currency.Contains(string.Empty + '\u20A1')) {
            return "CRC";


        } else if (currency.Contains("DKK")) {
            return "DKK";


        } else if (currency.Contains("EGP")) {
            return "EGP";


        } else if (currency.Contains("HKD")) {
            return "HKD";


        } else if (currency.Contains("HUF")) {
            return "HUF";


        } else if (currency.Contains(string.Empty + '\u20A8')) {
            return "INR";


        } else if (currency.Contains("INR")) {
            return "INR";


        } else if (currency.Contains("ILS")) {
            return "ILS";


        } else if (currency.Contains("LBP")) {
            return "LBP";


        } else if (currency.Contains("LTL")) {
            return "LTL";


        } else if (currency.Contains("MAD")) {
            return "MAD";


        } else if (currency.Contains("NZD")) {
            return "NZD";


        } else if (currency.Contains("NOK")) {
            return "NOK";


        } else if (currency.Contains("PKR")) {
            return "PKR";

        } else if (currency.Contains(string.Empty+'\u20B1')) {
            return "PHP";


        } else if (currency.Contains("PLN")) {
            return "PLN";


        } else if (currency.Contains("RON")) {
            return "RON";


        } else if (currency.Contains("RUB")) {
            return "RUB";


        } else if (currency.Contains(string.Empty+'\u20BD')) {
            return "RUB";


        } else if (currency.Contains("SAR")) {
            return "SAR";


        } else if (currency.Contains("SGD")) {
            return "SGD";


        } else if (currency.Contains("ZAR")) {
            return "ZAR";


        } else if (currency.Contains("SEK")) {
            return "SEK";


        } else if (currency.Contains("TWD")) {
            return "TWD";


        } else if (currency.Contains("TRY")) {
            return "TRY";

        } else if (currency.Contains("AED")) {
            return "AED";

        } else if (currency.Contains("VEF")) {
            return "VEF";


        } else if (currency.Contains("VND")) {
            return "VND";


        } else if (currency.Contains(@"R")) {
            return "ZAR";
        }

        return null;			
	}
}
