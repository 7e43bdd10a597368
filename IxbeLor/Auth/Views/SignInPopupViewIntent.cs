/*
 * Country lists and initial dropdown position handed to a sign-in popup; names and phone codes
 * share one index.
 */
using System.Collections.Generic;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views
{
    public class SignInPopupViewIntent
    {
        public List<string> CountryNames;
        public List<string> CountryPhoneCodes;
        public List<string> CountryCodes;
        public int InitialCountryDropDownPosition;
    }
}
