/*
 * Checks a value against a ValidationType: Undefined and Passport always pass, TZ uses a trailing
 * check digit, Email a regex and Phone an allowed character set. Validate dispatches by type, and
 * any other value, Guid included, throws DordaTecException, which is logged and rethrown. Each
 * checker returns false for null.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DordaTec.Common
{
	public class DataValidator
	{
		/// <summary>
		/// Caps the whole TZ string, check digit included, at 9 characters.
		/// </summary>
		static int MAX_SIZE_TZ = 9;
		static List<char> _phoneSymbols = new List<char>() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ' ', '-', '*', '+', '(', ')' };

		public enum ValidationType
		{
			Undefined = 0,
			TZ = 1,
			Passport = 2,
			Email = 3,
			Phone = 4,
			/// <summary>
			/// the same as string
			/// </summary>
			Guid = 99
		}

		/// <summary>
		/// An int outside the enum reaches the default branch and throws.
		/// </summary>
		public static bool Validate(int type, object Value)
		{
			return Validate((ValidationType)type, Value);
		}

		public static bool Validate(ValidationType ValidationType, object Value)
		{
			try
			{
				switch (ValidationType)
				{
					case ValidationType.Undefined:
						return true;
					case ValidationType.TZ:
						return ValidateTZ(Value);
					case ValidationType.Email:
						return ValidateEmail(Value);
					case ValidationType.Phone:
						return ValidatePhone(Value);
          case ValidationType.Passport:
            return true;
					default:
						throw new DordaTecException("Undefined validation type: " + ValidationType.ToString());
				}
			}
			catch (Exception err)
			{
				Logger.ExceptionLog<DataValidator>(err);
				throw;
			}
		}

		private static bool ValidateTZ(object Value)
		{
      if (Value == null)
      {
        return false;
      }

			string s = Value.ToString();

			if (string.IsNullOrEmpty(s) || s.Length > MAX_SIZE_TZ)
			{
				return false;
			}

			// The last character is the check digit and the rest feeds the sum; a one-character
			// string checks against an empty prefix, which yields '0', so "0" passes.
			return CalcTZControlSum(s.Substring(0, s.Length - 1)) == s[s.Length - 1];
		}

		/// <summary>
		/// Walks from the rightmost character, doubles every even offset and folds two-digit
		/// products (16 becomes 7), then returns the digit that brings the sum to a multiple of 10.
		/// For "12345678" the sum is 38, so it returns '2' and "123456782" is valid.
		/// </summary>
		private static char CalcTZControlSum(string TZ)
		{
			// Алгоритм контрольного числа через Луна
			int counter = 0, digit = 0;
			for (int i = 0; (i < TZ.Length && i < MAX_SIZE_TZ); i++)
			{
				digit = TZ[TZ.Length - i -1] - '0';
				if (i % 2 == 0)
				{
					digit *= 2;

					if (digit > 9)
					{
						digit = (digit % 10) + 1;
					}
				}

				counter += digit;
			}

			if (counter % 10 != 0)
			{
				counter = (10 - (counter % 10));
			}
			else
			{
				counter = 0;
			}

			return (Char)(counter + '0');
		}


		private static bool ValidateEmail(object Value)
		{
      if (Value == null)
      {
        return false;
      }

			string input = Value.ToString();

			if (string.IsNullOrEmpty(input) || input.IndexOf("@") < 0)
			{
				return false;
			}

			// Accepts letters, digits, underscore, hyphen and dot before the @, then dot-ended
			// domain labels or a bracketed numeric prefix, and ends with a 2 to 4 letter or 1 to 3
			// digit part.
			Regex regex = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

			if (regex.IsMatch(input))
				return true;
			else
				return false;
		}

		private static bool ValidatePhone(object Value)
		{
      if (Value == null)
      {
        return false;
      }

      string input = Value.ToString();

			// An empty string has no characters to reject, so it passes.
			foreach (char item in input)
			{
				if (!_phoneSymbols.Contains(item))
				{
					return false;
				}
			}

			return true;
		}
	}
}
