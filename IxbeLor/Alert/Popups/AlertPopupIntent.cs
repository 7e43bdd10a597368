/*
 * Holds the texts, button switches and click callbacks that describe one alert popup. The close
 * button is on by default and the reject button is off.
 */
using System;

namespace IxbeLor.Alert.Popups
{
    public class AlertPopupIntent
    {
        public string TitleText;
        public string DescriptionText;

        public string AcceptButtonText;
        public string RejectButtonText;
        public bool EnableCloseButton = true;
        public bool EnableRejectButton;

        public Action AcceptClicked;
        public Action RejectClicked;
        public Action CloseClicked;
    }
}
