/*
 * While enabled, appends the message text of every Unity log to a TMP_InputField on the same
 * GameObject.
 */
using TMPro;
using UnityEngine;

namespace NorriTro
{
    public class LogCatcher:MonoBehaviour
    {
        private TMP_InputField _inputField;

        private void Awake()
        {
            // Expects the input field on this GameObject; if it is missing, logging throws in the
            // callback.
            _inputField = GetComponent<TMP_InputField>();
        }
        private void OnEnable()
        {
            Application.logMessageReceived += LogCallback;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= LogCallback;
        }

        private void LogCallback(string logString, string stackTrace, LogType type)
        {
            // Only the message and a CRLF are appended; the stack trace and log type are dropped,
            // and the text is never trimmed.
            _inputField.text += logString + "\r\n";
        }
    }
}
