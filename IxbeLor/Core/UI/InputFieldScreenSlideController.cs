using TMPro;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    [RequireComponent(typeof(TMP_InputField), typeof(RectTransform))]
    public class InputFieldScreenSlideController : MonoBehaviour
    {
        private const int SlideDelta = 100;
        private const float MaxKeyboardSizeOnScreenPercents = 0.6f;
        [SerializeField] private RectTransform rootRectTransformToSlide;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private RectTransform inputFieldRectTransform;
        [SerializeField] private int keyboardHeightEditor;

        private Vector3 _initialRootPosY;
        private ScreenSlidePosition _screenSlidePosition;

        void Start()
        {
            _initialRootPosY = rootRectTransformToSlide.localPosition;
        }

        private void LateUpdate()
        {
            CheckAndSlideIfNeed();
        }

        private void CheckAndSlideIfNeed()
        {
            if (inputField.isFocused && TouchScreenKeyboard.visible)
            {
                if (_screenSlidePosition == ScreenSlidePosition.Initial)
                {
                    int keyboardHeight = GetKeyboardHeight();
                    if (keyboardHeight > 0 && keyboardHeight <= Screen.height * MaxKeyboardSizeOnScreenPercents)
                    {
                        int keyboardHeightOffset = Screen.height - keyboardHeight - SlideDelta;
                        float minRectYPosition = GetMinYPos(inputFieldRectTransform);
                        if (keyboardHeightOffset < minRectYPosition)
                        {
                            rootRectTransformToSlide.localPosition =
                                _initialRootPosY + new Vector3(0, minRectYPosition - keyboardHeightOffset);
                            _screenSlidePosition = ScreenSlidePosition.Raised;
                        }
                    }
                }
            }
            else if (_screenSlidePosition == ScreenSlidePosition.Raised)
            {
                rootRectTransformToSlide.localPosition = _initialRootPosY;
                _screenSlidePosition = ScreenSlidePosition.Initial;
            }
        }
#if UNITY_EDITOR
        private int GetKeyboardHeight() => keyboardHeightEditor;
#else
        private int GetKeyboardHeight()
        {
            using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                var view = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity")
                    .Get<AndroidJavaObject>("mUnityPlayer")
                    .Call<AndroidJavaObject>("getView");
                using (var rect = new AndroidJavaObject("android.graphics.Rect"))
                {
                    view.Call("getWindowVisibleDisplayFrame", rect);
                    var softKeyboardH = Screen.height - rect.Call<int>("height");
                    return softKeyboardH;
                }
            }
        }
#endif
        private static float GetMinYPos(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return Screen.height - RectTransformUtility.WorldToScreenPoint(Camera.main, corners[3]).y;
        }
    }
}
