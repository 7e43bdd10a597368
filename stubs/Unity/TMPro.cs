// Stand-in for TextMesh Pro (namespace TMPro): texts that keep their text, the input field (text with
// its value-changed / end-edit / submit events, validation and character limit) and the dropdown
// (options, value and its event). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Imitates the TextMesh Pro types without drawing anything. A text component stores its string
    /// and derives its text info by stripping rich-text tags with regular expressions, and its
    /// sizes come from a character-count estimate. The input field pushes its text into its text
    /// component through UpdateLabel, masking it for password and pin content, and raises its
    /// UnityEvents. The dropdown keeps its options and value and writes the chosen option into its
    /// caption through RefreshShownValue.
    /// </summary>
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BaselineLeft = 2049,
        Baseline = 2050,
        MidlineLeft = 4097,
        Midline = 4098,
        CaplineLeft = 8193,
        Capline = 8194
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32
    }

    public enum VerticalAlignmentOptions
    {
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        Baseline = 2048,
        Geometry = 4096,
        Capline = 8192
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3
    }

    public enum ColorMode
    {
        Single = 0,
        HorizontalGradient = 1,
        VerticalGradient = 2,
        FourCornersGradient = 3
    }

    [Serializable]
    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = color;
            topRight = color;
            bottomLeft = color;
            bottomRight = color;
        }

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    [Serializable]
    public class TMP_ColorGradient : ScriptableObject
    {
        public ColorMode colorMode = ColorMode.FourCornersGradient;
        public Color topLeft = Color.white;
        public Color topRight = Color.white;
        public Color bottomLeft = Color.white;
        public Color bottomRight = Color.white;

        public TMP_ColorGradient()
        {
        }

        public TMP_ColorGradient(Color color)
        {
            topLeft = color;
            topRight = color;
            bottomLeft = color;
            bottomRight = color;
        }
    }

    public class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public Material material { get; set; }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
    }

    public class TMP_StyleSheet : ScriptableObject
    {
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string _id;
        internal string _text;

        public string GetLinkID() => _id ?? "";

        public string GetLinkText() => _text ?? "";
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Vector2[] uvs0;
        public Color32[] colors32;
        public int[] triangles;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int vertexIndex;
        public int materialReferenceIndex;
        public bool isVisible;
        public Vector3 bottomLeft;
        public Vector3 topRight;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    /// <summary>Counts of the parsed text: characters (rich text tags removed), links, words and lines.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount = 1;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        private static readonly Regex LinkRegex = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex TagRegex = new Regex("<[^>]+>");

        /// <summary>
        /// TMP lays out glyphs, but this parse does not. It splits lines only at '\n' with no
        /// wrapping, and it leaves character corners and link first-character indices at zero. Only
        /// the characters and the counts come from the text.
        /// </summary>
        internal void Parse(TMP_Text owner, string text)
        {
            textComponent = owner;
            text = text ?? "";
            string plain = TagRegex.Replace(text, "");
            characterCount = plain.Length;
            characterInfo = plain.Select((c, i) => new TMP_CharacterInfo
            {
                character = c,
                index = i,
                isVisible = !char.IsWhiteSpace(c),
                vertexIndex = i * 4,
                materialReferenceIndex = 0
            }).ToArray();
            // The mesh arrays are sized at four vertices and six triangle indices per character,
            // but every position and UV stays zero, unlike the geometry TMP generates.
            int vertexCount = plain.Length * 4;
            Color32 white = new Color32(255, 255, 255, 255);
            meshInfo = new[]
            {
                new TMP_MeshInfo
                {
                    mesh = new Mesh(),
                    vertexCount = vertexCount,
                    vertices = new Vector3[vertexCount],
                    uvs0 = new Vector2[vertexCount],
                    colors32 = Enumerable.Repeat(white, vertexCount).ToArray(),
                    triangles = new int[plain.Length * 6]
                }
            };
            spaceCount = plain.Count(c => c == ' ');
            wordCount = plain.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            string[] lines = plain.Split('\n');
            lineCount = plain.Length == 0 ? 0 : lines.Length;
            lineInfo = lines.Select(l => new TMP_LineInfo { characterCount = l.Length }).ToArray();
            linkInfo = LinkRegex.Matches(text).Cast<Match>().Select(m => new TMP_LinkInfo
            {
                textComponent = owner,
                _id = m.Groups[1].Value,
                _text = TagRegex.Replace(m.Groups[2].Value, ""),
                linkIdLength = m.Groups[1].Value.Length,
                linkTextLength = m.Groups[2].Value.Length,
                hashCode = m.Groups[1].Value.GetHashCode()
            }).ToArray();
            linkCount = linkInfo.Length;
        }
    }

    /// <summary>Keeps its text and settings; the text info is parsed from the text (no glyph layout).</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [NonSerialized]
        private TMP_TextInfo _textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value ?? "";
                havePropertiesChanged = true;
                OnTextChanged?.Invoke(this);
            }
        }

        /// <summary>Raised when the text changes (the player's screen and tests may watch it).</summary>
        public static event Action<TMP_Text> OnTextChanged;

        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Material fontMaterial { get; set; }
        public Material[] fontSharedMaterials { get; set; } = new Material[0];
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TMP_StyleSheet styleSheet { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool richText { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int pageToDisplay { get; set; } = 1;
        public int firstVisibleCharacter { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);
        public TMP_ColorGradient colorGradientPreset { get; set; }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }
        public bool havePropertiesChanged { get; set; }
        /// <summary>
        /// Always false here, while TMP reports overflow after it lays out the text.
        /// </summary>
        public bool isTextOverflowing => false;
        public bool isUsingBold => (fontStyle & FontStyles.Bold) != 0;

        [NonSerialized]
        private string _parsedText;

        /// <summary>Parsed again when the text changed or ForceMeshUpdate is called.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo == null || _parsedText != m_text)
                {
                    _textInfo ??= new TMP_TextInfo();
                    _textInfo.Parse(this, m_text);
                    _parsedText = m_text;
                }
                return _textInfo;
            }
        }

        /// <summary>
        /// Empty here, so no mesh is ever filled.
        /// </summary>
        public virtual void UpdateGeometry(Mesh mesh, int index)
        {
        }

        /// <summary>
        /// The width is a guess of half the font size per character of the longest line, and the
        /// height is 1.2 times the font size per line. For example, 10 characters at size 36 give
        /// 180. TMP measures glyph metrics instead.
        /// </summary>
        private static float Estimate(string s, float size) => s.Split('\n').Select(l => l.Length).DefaultIfEmpty(0).Max() * size * 0.5f;

        private string Plain => Regex.Replace(m_text ?? "", "<[^>]+>", "");

        public virtual float preferredWidth => Estimate(Plain, fontSize);
        public virtual float preferredHeight => Math.Max(1, Plain.Split('\n').Length) * fontSize * 1.2f;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f));
        public Bounds textBounds => bounds;

        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        public Vector2 GetPreferredValues(string text) =>
            new Vector2(Estimate(text ?? "", fontSize), Math.Max(1, (text ?? "").Split('\n').Length) * fontSize * 1.2f);

        /// <summary>
        /// The width and height are ignored here, while TMP uses them as the bounds for layout.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();

        public Vector2 GetRenderedValues() => GetPreferredValues();

        /// <summary>
        /// The argument is ignored here.
        /// </summary>
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => GetPreferredValues();

        public TMP_TextInfo GetTextInfo(string text)
        {
            TMP_TextInfo info = new TMP_TextInfo();
            info.Parse(this, text);
            return info;
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);

        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);

        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        public void SetText(System.Text.StringBuilder sourceText) => text = sourceText.ToString();

        public void SetText(char[] sourceText) => text = new string(sourceText);

        /// <summary>TMP's SetText format: {0}, {1:2} (2 decimals) ...</summary>
        private static string Format(string source, params float[] args) =>
            Regex.Replace(source ?? "", @"\{(\d)(?::(\d+))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length)
                {
                    return m.Value;
                }
                int decimals = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                return args[i].ToString("F" + decimals, CultureInfo.InvariantCulture);
            });

        public void ForceMeshUpdate() => ForceMeshUpdate(false);

        /// <summary>
        /// No mesh is built here, unlike TMP. It only clears the changed flag and drops the parsed
        /// text, so the next read of textInfo parses again.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            havePropertiesChanged = false;
            _parsedText = null;
        }

        public void UpdateMeshPadding()
        {
        }

        /// <summary>
        /// Does nothing here, while TMP copies edited vertex data from textInfo to the mesh.
        /// </summary>
        public void UpdateVertexData()
        {
        }

        public string GetParsedText() => Plain;
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual float minWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>No glyph layout here: a point inside the text's rect hits its first link.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            TMP_TextInfo info = text.textInfo;
            if (info.linkCount == 0)
            {
                return -1;
            }
            return RectTransformUtility.RectangleContainsScreenPoint(text.rectTransform, position, camera) ? 0 : -1;
        }

        /// <summary>
        /// Always -1 here, while TMP finds the character or word under the point from its layout.
        /// </summary>
        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly) => -1;

        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera) => -1;

        public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera) =>
            RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, camera);
    }

    [Serializable]
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    /// <summary>The input field: text, caret, validation, character limit and the events of the real one.</summary>
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerClickHandler, ISubmitHandler, ICancelHandler, ICanvasElement, ILayoutElement, IScrollHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2
        }

        public enum CharacterValidation
        {
            None = 0,
            Digit = 1,
            Integer = 2,
            Decimal = 3,
            Alphanumeric = 4,
            Name = 5,
            Regex = 6,
            EmailAddress = 7,
            CustomValidator = 8
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class TextSelectionEvent : UnityEvent<string, int, int>
        {
        }

        [Serializable]
        public class TouchScreenKeyboardEvent : UnityEvent<TouchScreenKeyboard.Status>
        {
        }

        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        protected TMP_Text m_TextComponent;

        [SerializeField]
        protected Graphic m_Placeholder;

        [SerializeField]
        private ContentType m_ContentType;

        [SerializeField]
        private InputType m_InputType;

        [SerializeField]
        private LineType m_LineType;

        [SerializeField]
        private CharacterValidation m_CharacterValidation;

        [SerializeField]
        private TMP_InputValidator m_InputValidator;

        [SerializeField]
        private string m_RegexValue = "";

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();

        [SerializeField]
        private SelectionEvent m_OnSelect = new SelectionEvent();

        [SerializeField]
        private SelectionEvent m_OnDeselect = new SelectionEvent();

        [SerializeField]
        private TextSelectionEvent m_OnTextSelection = new TextSelectionEvent();

        [SerializeField]
        private TextSelectionEvent m_OnEndTextSelection = new TextSelectionEvent();

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private TouchScreenKeyboardEvent m_OnTouchScreenKeyboardStatusChanged = new TouchScreenKeyboardEvent();

        [NonSerialized]
        private OnValidateInput m_OnValidateInput;

        [NonSerialized]
        private bool _focused;

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        /// <summary>As in TMP, a content type sets the validation that goes with it.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Standard:
                    case ContentType.Autocorrected:
                    case ContentType.Password:
                        m_CharacterValidation = CharacterValidation.None;
                        break;
                    case ContentType.IntegerNumber:
                        m_CharacterValidation = CharacterValidation.Integer;
                        break;
                    case ContentType.DecimalNumber:
                        m_CharacterValidation = CharacterValidation.Decimal;
                        break;
                    case ContentType.Alphanumeric:
                        m_CharacterValidation = CharacterValidation.Alphanumeric;
                        break;
                    case ContentType.Name:
                        m_CharacterValidation = CharacterValidation.Name;
                        break;
                    case ContentType.EmailAddress:
                        m_CharacterValidation = CharacterValidation.EmailAddress;
                        break;
                    case ContentType.Pin:
                        m_CharacterValidation = CharacterValidation.Digit;
                        break;
                }
                if (value != ContentType.Custom)
                {
                    m_LineType = LineType.SingleLine;
                }
            }
        }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        /// <summary>As in TMP, setting a validator makes the validation custom.</summary>
        public TMP_InputValidator inputValidator
        {
            get => m_InputValidator;
            set
            {
                m_InputValidator = value;
                if (value != null)
                {
                    m_CharacterValidation = CharacterValidation.CustomValidator;
                    m_ContentType = ContentType.Custom;
                }
            }
        }
        public string regexValue { get => m_RegexValue; set => m_RegexValue = value; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool shouldHideMobileInput { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool isFocused => _focused;
        public bool wasCanceled { get; private set; }
        public char asteriskChar { get; set; } = '*';
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color caretColor { get; set; } = Color.black;
        public Color selectionColor { get; set; } = new Color(0.66f, 0.8f, 1f, 0.75f);
        public bool resetOnDeActivation { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool onFocusSelectAll { get; set; } = true;
        public float pointSize { get; set; } = 14f;
        public TMP_FontAsset fontAsset { get; set; }
        public RectTransform textViewport { get; set; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    text = m_Text.Substring(0, m_CharacterLimit);
                }
            }
        }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public TextSelectionEvent onTextSelection { get => m_OnTextSelection; set => m_OnTextSelection = value; }
        public TextSelectionEvent onEndTextSelection { get => m_OnEndTextSelection; set => m_OnEndTextSelection = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged { get => m_OnTouchScreenKeyboardStatusChanged; set => m_OnTouchScreenKeyboardStatusChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public int caretPosition { get; set; }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public int selectionStringAnchorPosition { get; set; }
        public int selectionStringFocusPosition { get; set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback = true)
        {
            value ??= "";
            if (m_Text == value)
            {
                return;
            }
            if (m_LineType == LineType.SingleLine)
            {
                value = value.Replace("\0", string.Empty).Replace("\n", "").Replace("\r", "");
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            m_Text = value;
            caretPosition = m_Text.Length;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string(asteriskChar, m_Text.Length)
                    : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        public void ForceLabelUpdate() => UpdateLabel();

        /// <summary>
        /// Types text as the keyboard would: each character passes the validator, onValidateInput and the
        /// character limit (raising value-changed per accepted character).
        /// </summary>
        public void TypeText(string input)
        {
            foreach (char c in input ?? "")
            {
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
                {
                    break;
                }
                string current = m_Text;
                int pos = current.Length;
                char accepted = c;
                if (m_OnValidateInput != null)
                {
                    accepted = m_OnValidateInput(current, pos, c);
                }
                else if (m_CharacterValidation == CharacterValidation.CustomValidator && m_InputValidator != null)
                {
                    string t = current;
                    int p = pos;
                    m_InputValidator.Validate(ref t, ref p, c);
                    SetText(t, true);
                    caretPosition = p;
                    continue;
                }
                else
                {
                    accepted = Validate(current, pos, c);
                }
                if (accepted != '\0')
                {
                    SetText(current + accepted, true);
                }
            }
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Digit:
                    return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains("-")) ? ch : '\0';
                case CharacterValidation.Decimal:
                    return char.IsDigit(ch) || (ch == '-' && pos == 0) || ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) ? ch : '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : '\0';
                case CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
                case CharacterValidation.Regex:
                    return string.IsNullOrEmpty(m_RegexValue) || Regex.IsMatch(ch.ToString(), m_RegexValue) ? ch : '\0';
                default:
                    return ch;
            }
        }

        public void ActivateInputField()
        {
            if (_focused)
            {
                return;
            }
            _focused = true;
            wasCanceled = false;
            m_OnSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!_focused)
            {
                return;
            }
            _focused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        /// <summary>The user finished editing (the keyboard's done key): end-edit, and submit on a single line.</summary>
        public void EndEdit(bool submit)
        {
            _focused = false;
            m_OnEndEdit.Invoke(m_Text);
            if (submit)
            {
                m_OnSubmit.Invoke(m_Text);
            }
            m_OnDeselect.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                ActivateInputField();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !_focused)
            {
                ActivateInputField();
            }
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            wasCanceled = true;
            DeactivateInputField();
        }

        /// <summary>
        /// Empty here, so key events never edit the text, while TMP handles typed keys in this
        /// callback. Text can only enter through the text property or TypeText.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Drag selection does nothing here, unlike TMP.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
        }

        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;

        public void MoveTextStart(bool shift) => caretPosition = 0;

        /// <summary>
        /// Empty here, while TMP updates its caret and label geometry during the canvas rebuild.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update)
        {
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => m_TextComponent != null ? m_TextComponent.preferredWidth : 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => m_TextComponent != null ? m_TextComponent.preferredHeight : 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 1;

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }
    }

    /// <summary>The dropdown: options, chosen value (raising onValueChanged) and the caption showing it.</summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            [SerializeField]
            private Sprite m_Image;

            [SerializeField]
            private Color m_Color = Color.white;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public OptionData(Sprite image)
            {
                m_Image = image;
            }

            public OptionData(string text, Sprite image)
            {
                m_Text = text;
                m_Image = image;
            }

            public OptionData(string text, Sprite image, Color color)
            {
                m_Text = text;
                m_Image = image;
                m_Color = color;
            }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public Color color { get => m_Color; set => m_Color = value; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField]
            private List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private RectTransform m_Template;

        [SerializeField]
        private TMP_Text m_CaptionText;

        [SerializeField]
        private Image m_CaptionImage;

        [SerializeField]
        private Graphic m_Placeholder;

        [SerializeField]
        private TMP_Text m_ItemText;

        [SerializeField]
        private Image m_ItemImage;

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private OptionDataList m_Options = new OptionDataList();

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        [SerializeField]
        private float m_AlphaFadeSpeed = 0.15f;

        [NonSerialized]
        private bool _expanded;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public TMP_Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
        public Image captionImage { get => m_CaptionImage; set => m_CaptionImage = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public Image itemImage { get => m_ItemImage; set => m_ItemImage = value; }
        public float alphaFadeSpeed { get => m_AlphaFadeSpeed; set => m_AlphaFadeSpeed = value; }
        public bool IsExpanded => _expanded;
        public bool MultiSelect { get; set; }

        public List<OptionData> options
        {
            get => m_Options.options;
            set
            {
                m_Options.options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int v, bool sendCallback)
        {
            if (Application.isPlaying && (v == m_Value || options.Count == 0))
            {
                return;
            }
            m_Value = Mathf.Clamp(v, m_Placeholder ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = options.Count == 0 || m_Value == -1;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            this.options.AddRange(options.Select(o => new OptionData(o)));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            this.options.AddRange(options.Select(o => new OptionData(o)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = m_Placeholder ? -1 : 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Show only sets a flag here, while TMP builds the option list from the template. Hide
        /// likewise only clears the flag instead of removing that list.
        /// </summary>
        public void Show() => _expanded = true;

        public void Hide() => _expanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        public virtual void OnCancel(BaseEventData eventData) => Hide();

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }
    }
}
