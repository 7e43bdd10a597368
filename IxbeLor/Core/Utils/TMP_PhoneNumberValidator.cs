using TMPro;
using UnityEngine;

namespace IxbeLor.Core.Utils
{
	/// <summary>
	/// Input Validator that checks contents of field against a specified phone numbers.
	/// </summary>
	[CreateAssetMenu(fileName = "TMP_PhoneNumberValidator", menuName = "GameService/TextMeshPro/Input Validators/Phone Numbers")]
	public class TMP_PhoneNumberValidator : TMP_InputValidator
	{
		[SerializeField] private string phoneNumberReference;

		public string PhoneNumberReference {
			get { return phoneNumberReference; }
			set { phoneNumberReference = value; }
		}

		// Custom text input validation function
		public override char Validate(ref string text, ref int pos, char ch)
		{
			// Non-digits are rejected; '\0' inserts nothing.
			if (!char.IsDigit(ch))
				return '\0';

			// Append the character to the text
			if (pos != text.Length)
				text = text.Substring(0, pos);

			// Within the reference pattern, a non-digit there gets '-' inserted before the typed
			// digit; its last position is never checked.
			if (pos < phoneNumberReference.Length - 1) {
				if (char.IsDigit(phoneNumberReference[pos])) {
					text += ch;
					pos += 1;
					return ch;
				}
				text += '-';
				text += ch;
				pos += 2;
				return ch;
			}

			text += ch;
			pos += 1;
			return ch;
		}
	}
}
