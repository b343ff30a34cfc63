// Stand-in for Unity's UI components (UnityEngine.UI): graphics, texts, images, buttons and input
// fields as plain data, with the events that the plugin listens to. Nothing is drawn. Written from
// the plugin's calls; it is not Unity's code.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color;
    public Material material;
    public bool raycastTarget = true;

    public RectTransform rectTransform => (RectTransform)transform;
}

public class Text : Graphic
{
    public string text = "";
    public int fontSize = 14;
    public TextAnchor alignment;
    public HorizontalWrapMode horizontalOverflow;
    public bool resizeTextForBestFit;
    public int resizeTextMinSize, resizeTextMaxSize;
}

public class Image : Graphic
{
    public enum Type { Simple, Sliced }

    public Sprite sprite;
    public Type type;
}

public class Selectable : Behaviour
{
    public enum Transition { None, ColorTint }

    public Transition transition = Transition.ColorTint;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    public ButtonClickedEvent onClick = new();
}

public class InputField : Selectable
{
    public enum ContentType { Standard, DecimalNumber }

    public class OnChangeEvent : UnityEvent<string>
    {
    }

    public class EndEditEvent : UnityEvent<string>
    {
    }

    string shown = "";
    public OnChangeEvent onValueChanged = new();
    public EndEditEvent onEndEdit = new();
    public ContentType contentType;
    public int characterLimit;
    public Text textComponent;
    public Color selectionColor;

    /// <summary>Setting the text shows it and raises onValueChanged.</summary>
    public string text
    {
        get => shown;
        set
        {
            SetTextWithoutNotify(value);
            onValueChanged.Invoke(value);
        }
    }

    public void SetTextWithoutNotify(string input)
    {
        shown = input;
        textComponent.text = input;
    }
}
