/*
 * A Unity popup window that keeps a header, a body and a footer of up to three buttons, configured
 * through properties or in bulk by Apply(Size) and Apply(Settings). Header and footer setters
 * toggle child objects, then recompute whether the header or footer container should show at all.
 * Clicks raise UnityEvents and ask the UIPopupManager singleton to close the popup content: the
 * header close button always does, and each footer button does when its flag is set. Open
 * activates the object and calls popupContent.OnOpen, optionally starting the Animate coroutine.
 * Close either animates first or goes straight to OnClose, which clears listeners, returns the
 * content and the window to their pools and updates the manager's blocker.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections;
using System;

namespace DORDANOR.Art.UI
{
  /// <summary>
  /// Animate reads the Canvas lazily through the canvas property, and the GraphicRaycaster lets the
  /// buttons receive clicks.
  /// </summary>
  [RequireComponent(typeof(Canvas))]
  [RequireComponent(typeof(GraphicRaycaster))]
  [AddComponentMenu("DORDANOR/UI/Popup Window")]
  public class UIPopupWindow : MonoBehaviour
  {
    #region ENUMS
    /// <summary>
    /// In Open and Close any value other than None starts Animate, including Undefined, which the
    /// click handlers pass to the manager. For Undefined the switch in Animate leaves the closed
    /// position at zero, so only scale and alpha change.
    /// </summary>
    public enum Animation
    {
      Undefined,
      None,
      ScaleBottom,
      ScaleTop
    }
    #endregion

    #region SUBCLASSES
    /// <summary>
    /// Apply(Size) copies these values: preferred sizes go to window.sizeDelta, minimums to the
    /// LayoutElement and the expand flags to the ContentSizeFitter fit modes.
    /// </summary>
    [Serializable]
    public class Size
    {
      public bool expandHorizontally;
      public bool expandVertically;

      public int preferredHeight = 250;
      public int preferredWidth = 450;

      public int minimumHeight = 250;
      public int minimumWidth = 450;
    }

    /// <summary>
    /// Apply(Settings) copies these values property by property. Labels default to empty, so a
    /// footer button with no icon and an empty label is deactivated when applied.
    /// </summary>
    [Serializable]
    public class Settings
    {
      UIPopupWindow window;
      [Header("Header")]
      public Sprite headerIcon;
      public string headerLabel = string.Empty;
      public bool useHeaderCloseButton = true;
      public bool hideHeaderIfEmpty;

      [Header("Footer")]
      public Sprite leftButtonIcon;
      public string leftButtonLabel = string.Empty;
      public bool leftButtonClosesWindow = true;
      public Sprite centerButtonIcon;
      public string centerButtonLabel = string.Empty;
      public bool centerButtonClosesWindow = true;
      public Sprite rightButtonIcon;
      public string rightButtonLabel = string.Empty;
      public bool rightButtonClosesWindow = true;
      public bool hideFooterIfEmpty = true;
    }
    #endregion

    #region VARIABLES

    /// <summary>
    /// The header and all button label setters read this flag, and the stored text is what the
    /// getters return, so "ok" is kept and read back as "OK".
    /// </summary>
    [SerializeField]
    private bool forceLabelsToUppercase = true;


    // The popup window
    [SerializeField]
    [Header("Window")]
    private RectTransform window;
    [SerializeField]
    private ContentSizeFitter windowContentSizeFitter;
    [SerializeField]
    private LayoutElement windowLayoutElement;
    [SerializeField]
    private CanvasGroup windowCanvasGroup;

    // The window header
    [SerializeField]
    [Header("Header")]
    private RectTransform header;
    [SerializeField]
    private Image headerIconImage;
    [SerializeField]
    private Text headerLabelText;
    [SerializeField]
    private Button headerCloseButton;
    /// <summary>
    /// Backing flag for hideHeaderIfEmpty, read by SetHeaderVisibility. It starts true, while a
    /// default Settings instance sets it false.
    /// </summary>
    private bool _hideHeaderIfEmpty = true;

    // Where all the content goes
    [Header("Body")]
    public RectTransform body;

    // The window footer
    [SerializeField]
    [Header("Footer")]
    private RectTransform footer;
    [Space(20)]
    public Button leftButton;
    [SerializeField]
    private Image leftButtonImage;
    [SerializeField]
    private Text leftButtonLabelText;
    [Space(20)]
    public Button centerButton;
    [SerializeField]
    private Image centerButtonImage;
    [SerializeField]
    private Text centerButtonLabelText;
    [Space(20)]
    public Button rightButton;
    [SerializeField]
    private Image rightButtonImage;
    [SerializeField]
    private Text rightButtonLabelText;
    /// <summary>
    /// Backing flags for the footer properties; the click handlers read the ...ClosesWindow flags
    /// at click time, not at Apply time.
    /// </summary>
    private bool _hideFooterIfEmpty = true;
    private bool _leftButtonClosesWindow = true;
    private bool _centerButtonClosesWindow = true;
    private bool _rightButtonClosesWindow = true;

    /// <summary>
    /// Open and OnClose call into this content, and OnClose pools it and sets this field to null,
    /// so it must be assigned again before the next Open.
    /// </summary>
    [HideInInspector]
    public UIPopupContent popupContent;

    /// <summary>
    /// OnClose fires onClose and then clears the listeners of all five events, so a subscriber
    /// added here only hears one opening.
    /// </summary>
    [HideInInspector]
    public UnityEvent onClose;
    [HideInInspector]
    public UnityEvent onCloseButtonClick;
    [HideInInspector]
    public UnityEvent onLeftButtonClick;
    [HideInInspector]
    public UnityEvent onCenterButtonClick;
    [HideInInspector]
    public UnityEvent onRightButtonClick;

    /// <summary>
    /// Cache filled on first use by the canvas property.
    /// </summary>
    private Canvas _canvas;

    #endregion

    #region GETTERS AND SETTERS
    #region WINDOW GETTERS AND SETTERS
    /// <summary>
    /// Reads and writes window.sizeDelta.y; the getter truncates the float, so 250.7 reads back as
    /// 250.
    /// </summary>
    [HideInInspector]
    public int preferredHeight
    {
      get
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return 0;
        }
        return (int)window.sizeDelta.y;
      }
      set
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return;
        }
        window.sizeDelta = new Vector2(window.sizeDelta.x, value);
      }
    }

    [HideInInspector]
    public int preferredWidth
    {
      get
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return 0;
        }
        return (int)window.sizeDelta.x;
      }
      set
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return;
        }
        window.sizeDelta = new Vector2(value, window.sizeDelta.y);
      }
    }

    /// <summary>
    /// The getter is true only when verticalFit is PreferredSize; setting false picks
    /// Unconstrained, which leaves the height to sizeDelta.
    /// </summary>
    [HideInInspector]
    public bool expandVertically
    {
      get
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return false;
        }
        return windowContentSizeFitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize;
      }
      set
      {
        if (windowContentSizeFitter == null)
        {
          Debug.LogWarning("Popup Window : No window ContentSizeFitter defined.");
          return;
        }
        windowContentSizeFitter.verticalFit = value ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
      }
    }

    [HideInInspector]
    public bool expandHorizontally
    {
      get
      {
        if (window == null)
        {
          Debug.LogWarning("Popup Window : No window RectTransform defined.");
          return false;
        }
        return windowContentSizeFitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize;
      }
      set
      {
        if (windowContentSizeFitter == null)
        {
          Debug.LogWarning("Popup Window : No window ContentSizeFitter defined.");
          return;
        }
        windowContentSizeFitter.horizontalFit = value ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
      }
    }
    
    /// <summary>
    /// Stored as a float on the LayoutElement and returned truncated to int.
    /// </summary>
    [HideInInspector]
    public int minimumHeight
    {
      get
      {
        if (windowLayoutElement == null)
        {
          Debug.LogWarning("Popup Window : No window LayoutElement defined.");
          return 0;
        }
        return (int)windowLayoutElement.minHeight;
      }
      set
      {
        if (windowLayoutElement == null)
        {
          Debug.LogWarning("Popup Window : No window LayoutElement defined.");
          return;
        }
        windowLayoutElement.minHeight = value;
      }
    }

    [HideInInspector]
    public int minimumWidth
    {
      get
      {
        if (windowLayoutElement == null)
        {
          Debug.LogWarning("Popup Window : No window LayoutElement defined.");
          return 0;
        }
        return (int)windowLayoutElement.minWidth;
      }
      set
      {
        if (windowLayoutElement == null)
        {
          Debug.LogWarning("Popup Window : No window LayoutElement defined.");
          return;
        }
        windowLayoutElement.minWidth = value;
      }
    }
    #endregion

    #region HEADER GETTERS AND SETTERS
    /// <summary>
    /// The getter still returns the flag when the header is missing, only warning. The setter
    /// recomputes visibility at once, so the flag takes effect without touching any other header
    /// property.
    /// </summary>
    [HideInInspector]
    public bool hideHeaderIfEmpty
    {
      get
      {
        if (header == null)
          Debug.LogWarning("Popup Window : No header RectTransform defined.");
        return _hideHeaderIfEmpty;
      }
      set
      {
        _hideHeaderIfEmpty = value;
        SetHeaderVisibility();
      }
    }
    /// <summary>
    /// The header shows when hiding is off, or when the icon object is active, the label is
    /// non-empty or the close button is active. activeSelf is used, so children count even while
    /// the header itself is inactive. Example: flag true, no icon, empty label and close button off
    /// deactivates the header.
    /// </summary>
    private void SetHeaderVisibility()
    {
      if (header == null)
      {
        Debug.LogWarning("Popup Window : No header RectTransform defined.");
        return;
      }
      else if (!hideHeaderIfEmpty)
      {
        header.gameObject.SetActive(true);
        return;
      }
      else if ((headerIconImage && headerIconImage.gameObject.activeSelf) ||
          (headerLabelText && !string.IsNullOrEmpty(headerLabelText.text)) ||
          (headerCloseButton && headerCloseButton.gameObject.activeSelf))
      {
        header.gameObject.SetActive(true);
        return;
      }
      header.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting a null sprite also deactivates the icon object, which can in turn hide the header
    /// through SetHeaderVisibility.
    /// </summary>
    [HideInInspector]
    public Sprite headerIcon
    {
      get
      {
        if (headerIconImage == null)
        {
          Debug.LogWarning("Popup Window : No header icon Image defined.");
          return null;
        }
        return headerIconImage.sprite;
      }
      set
      {
        if (headerIconImage == null)
        {
          Debug.LogWarning("Popup Window : No header icon Image defined.");
          return;
        }
        headerIconImage.sprite = value;
        headerIconImage.gameObject.SetActive(value != null);
        SetHeaderVisibility();
      }
    }

    [HideInInspector]
    public string headerLabel
    {
      get
      {
        if (headerLabelText == null)
        {
          Debug.LogWarning("Popup Window : No header label Text defined.");
          return null;
        }
        return headerLabelText.text;
      }
      set
      {
        if (headerLabelText == null)
        {
          Debug.LogWarning("Popup Window : No header label Text defined.");
          return;
        }
        // The uppercased text is stored, so the emptiness test in SetHeaderVisibility sees the
        // same text the user sees.
        headerLabelText.text = forceLabelsToUppercase ? value.ToUpper() : value;
        SetHeaderVisibility();
      }
    }

    /// <summary>
    /// The getter reflects activeSelf of the close button object. The setter recomputes header
    /// visibility even when the button is missing.
    /// </summary>
    [HideInInspector]
    public bool useHeaderCloseButton
    {
      get
      {
        if (headerCloseButton == null)
        {
          Debug.LogWarning("Popup Window : No header close Button defined.");
          return false;
        }
        return headerCloseButton.gameObject.activeSelf;
      }
      set
      {
        if (headerCloseButton == null)
          Debug.LogWarning("Popup Window : No header close Button defined.");
        else
          headerCloseButton.gameObject.SetActive(value);
        SetHeaderVisibility();
      }
    }
    #endregion
    #region FOOTER GETTERS AND SETTERS
    [HideInInspector]
    public bool hideFooterIfEmpty
    {
      get
      {
        if (footer == null)
          Debug.LogWarning("Popup Window : No footer RectTransform defined.");
        return _hideFooterIfEmpty;
      }
      set
      {
        _hideFooterIfEmpty = value;
        SetFooterVisibility();
      }
    }

    /// <summary>
    /// Same rule as SetHeaderVisibility: the footer shows when hiding is off or when any of the
    /// three buttons is active by activeSelf.
    /// </summary>
    private void SetFooterVisibility()
    {
      if (footer == null)
      {
        Debug.LogWarning("Popup Window : No footer RectTransform defined.");
        return;
      }
      else if (!hideFooterIfEmpty)
      {
        footer.gameObject.SetActive(true);
        return;
      }
      else if ((leftButton && leftButton.gameObject.activeSelf) ||
          (centerButton && centerButton.gameObject.activeSelf) ||
          (rightButton && rightButton.gameObject.activeSelf))
      {
        footer.gameObject.SetActive(true);
        return;
      }
      footer.gameObject.SetActive(false);
    }

    #region LEFT FOOTER BUTTON
    /// <summary>
    /// Only stores the flag; LeftButtonClick reads it when clicked.
    /// </summary>
    [HideInInspector]
    public bool leftButtonClosesWindow
    {
      get
      {
        if (leftButton == null)
          Debug.LogWarning("Popup Window : No left Button defined.");
        return _leftButtonClosesWindow;
      }
      set
      {
        if (leftButton == null)
          Debug.LogWarning("Popup Window : No left Button defined.");
        _leftButtonClosesWindow = value;
      }
    }

    /// <summary>
    /// The setter keeps the button active and interactable when it has an icon or a label, and
    /// deactivates it otherwise. Example: null icon and "" label hides the button, and if the other
    /// two are also hidden with hideFooterIfEmpty set, the footer hides too.
    /// </summary>
    [HideInInspector]
    public Sprite leftButtonIcon
    {
      get
      {
        if (leftButton == null)
        {
          Debug.LogWarning("Popup Window : No left Button defined.");
          return null;
        }
        if (leftButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No left button Image defined.");
          return null;
        }
        return leftButtonImage.sprite;
      }
      set
      {
        if (leftButton == null)
        {
          Debug.LogWarning("Popup Window : No left Button defined.");
          return;
        }
        if (leftButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No left button Image defined.");
          return;
        }
        leftButtonImage.sprite = value;
        leftButtonImage.gameObject.SetActive(value != null);
        // This reads the leftButtonLabel getter, which returns null when the Text is missing;
        // IsNullOrEmpty treats that as no label.
        if (leftButtonImage.sprite != null || !string.IsNullOrEmpty(leftButtonLabel))
        {
          leftButton.interactable = true;
          leftButton.gameObject.SetActive(true);
        }
        else
        {
          leftButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }

    [HideInInspector]
    public string leftButtonLabel
    {
      get
      {
        if (leftButton == null)
        {
          Debug.LogWarning("Popup Window : No left Button defined.");
          return null;
        }
        if (leftButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No left button Text defined.");
          return null;
        }
        return leftButtonLabelText.text;
      }
      set
      {
        if (leftButton == null)
        {
          Debug.LogWarning("Popup Window : No left Button defined.");
          return;
        }
        if (leftButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No left button Text defined.");
          return;
        }
        leftButtonLabelText.text = forceLabelsToUppercase ? value.ToUpper() : value;
        // The visibility rule matches the icon setter, so whichever of icon or label is set last
        // decides the button's final state.
        if (!string.IsNullOrEmpty(leftButtonLabelText.text) || leftButtonIcon != null)
        {
          leftButton.interactable = true;
          leftButton.gameObject.SetActive(true);
        }
        else
        {
          leftButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }
    #endregion
    #region CENTER FOOTER BUTTON

    /// <summary>
    /// Only stores the flag; CenterButtonClick reads it when clicked.
    /// </summary>
    [HideInInspector]
    public bool centerButtonClosesWindow
    {
      get
      {
        if (centerButton == null)
          Debug.LogWarning("Popup Window : No center Button defined.");
        return _centerButtonClosesWindow;
      }
      set
      {
        if (centerButton == null)
          Debug.LogWarning("Popup Window : No center Button defined.");
        _centerButtonClosesWindow = value;
      }
    }

    /// <summary>
    /// Same rule as the left icon: shown and interactable with an icon or a label, deactivated with
    /// neither, then the footer is re-evaluated.
    /// </summary>
    [HideInInspector]
    public Sprite centerButtonIcon
    {
      get
      {
        if (centerButton == null)
        {
          Debug.LogWarning("Popup Window : No center Button defined.");
          return null;
        }
        if (centerButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No center button Image defined.");
          return null;
        }
        return centerButtonImage.sprite;
      }
      set
      {
        if (centerButton == null)
        {
          Debug.LogWarning("Popup Window : No center Button defined.");
          return;
        }
        if (centerButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No center button Image defined.");
          return;
        }
        centerButtonImage.sprite = value;
        centerButtonImage.gameObject.SetActive(value != null);
        if (centerButtonImage.sprite != null || !string.IsNullOrEmpty(centerButtonLabel))
        {
          centerButton.interactable = true;
          centerButton.gameObject.SetActive(true);
        }
        else
        {
          centerButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }

    /// <summary>
    /// Same rule as the left label, using the uppercased text when forceLabelsToUppercase is set.
    /// </summary>
    [HideInInspector]
    public string centerButtonLabel
    {
      get
      {
        if (centerButton == null)
        {
          Debug.LogWarning("Popup Window : No center Button defined.");
          return null;
        }
        if (centerButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No center button Text defined.");
          return null;
        }
        return centerButtonLabelText.text;
      }
      set
      {
        if (centerButton == null)
        {
          Debug.LogWarning("Popup Window : No center Button defined.");
          return;
        }
        if (centerButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No center button Text defined.");
          return;
        }
        centerButtonLabelText.text = forceLabelsToUppercase ? value.ToUpper() : value;
        if (!string.IsNullOrEmpty(centerButtonLabelText.text) || centerButtonIcon != null)
        {
          centerButton.interactable = true;
          centerButton.gameObject.SetActive(true);
        }
        else
        {
          centerButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }
    #endregion
    #region RIGHT FOOTER BUTTON

    /// <summary>
    /// Only stores the flag; RightButtonClick reads it when clicked.
    /// </summary>
    [HideInInspector]
    public bool rightButtonClosesWindow
    {
      get
      {
        if (rightButton == null)
          Debug.LogWarning("Popup Window : No right Button defined.");
        return _rightButtonClosesWindow;
      }
      set
      {
        if (rightButton == null)
          Debug.LogWarning("Popup Window : No right Button defined.");
        _rightButtonClosesWindow = value;
      }
    }

    /// <summary>
    /// Same rule as the left icon, for the right button.
    /// </summary>
    [HideInInspector]
    public Sprite rightButtonIcon
    {
      get
      {
        if (rightButton == null)
        {
          Debug.LogWarning("Popup Window : No right Button defined.");
          return null;
        }
        if (rightButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No right button Image defined.");
          return null;
        }
        return rightButtonImage.sprite;
      }
      set
      {
        if (rightButton == null)
        {
          Debug.LogWarning("Popup Window : No right Button defined.");
          return;
        }
        if (rightButtonImage == null)
        {
          Debug.LogWarning("Popup Window : No right button Image defined.");
          return;
        }
        rightButtonImage.sprite = value;
        rightButtonImage.gameObject.SetActive(value != null);
        if (rightButtonImage.sprite != null || !string.IsNullOrEmpty(rightButtonLabel))
        {
          rightButton.interactable = true;
          rightButton.gameObject.SetActive(true);
        }
        else
        {
          rightButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }

    /// <summary>
    /// Same rule as the left label, for the right button.
    /// </summary>
    [HideInInspector]
    public string rightButtonLabel
    {
      get
      {
        if (rightButton == null)
        {
          Debug.LogWarning("Popup Window : No right Button defined.");
          return null;
        }
        if (rightButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No right button Text defined.");
          return null;
        }
        return rightButtonLabelText.text;
      }

      set
      {
        if (rightButton == null)
        {
          Debug.LogWarning("Popup Window : No right Button defined.");
          return;
        }
        if (rightButtonLabelText == null)
        {
          Debug.LogWarning("Popup Window : No right button Text defined.");
          return;
        }
        rightButtonLabelText.text = forceLabelsToUppercase ? value.ToUpper() : value;
        if (!string.IsNullOrEmpty(rightButtonLabelText.text) || rightButtonIcon != null)
        {
          rightButton.interactable = true;
          rightButton.gameObject.SetActive(true);
        }
        else
        {
          rightButton.gameObject.SetActive(false);
        }
        SetFooterVisibility();
      }
    }
    #endregion
    #endregion
    #region CANVAS
    /// <summary>
    /// Calls GetComponent once and reuses the cached Canvas; RequireComponent makes sure one is
    /// present.
    /// </summary>
    public Canvas canvas
    {
      get
      {
        if (_canvas == null)
          _canvas = GetComponent<Canvas>();
        return _canvas;
      }
    }
    #endregion
    #endregion
    #region METHODS
    /// <summary>
    /// Wires the Button onClick events to the private handlers once per instance. OnClose clears
    /// only the public UnityEvents, not these listeners, so a pooled window keeps working. All four
    /// button references must be assigned.
    /// </summary>
    void Awake()
    {
      headerCloseButton.onClick.AddListener(CloseButtonClick);
      leftButton.onClick.AddListener(LeftButtonClick);
      centerButton.onClick.AddListener(CenterButtonClick);
      rightButton.onClick.AddListener(RightButtonClick);
    }

    /// <summary>
    /// Preferred sizes are written to sizeDelta first, then the minimums, then the fit modes that
    /// decide whether sizeDelta or the content drives the size.
    /// </summary>
    public void Apply(Size size)
    {
      preferredHeight = size.preferredHeight;
      preferredWidth = size.preferredWidth;
      minimumHeight = size.minimumHeight;
      minimumWidth = size.minimumWidth;
      expandHorizontally = size.expandHorizontally;
      expandVertically = size.expandVertically;
    }

    /// <summary>
    /// Each icon is set before its label, so a button may turn on briefly using the old label until
    /// the label setter settles it. hideHeaderIfEmpty and hideFooterIfEmpty come last, so their
    /// final visibility pass sees all the new content.
    /// </summary>
    public void Apply(Settings settings)
    {
      // Header
      headerIcon = settings.headerIcon;
      headerLabel = settings.headerLabel;
      useHeaderCloseButton = settings.useHeaderCloseButton;
      hideHeaderIfEmpty = settings.hideHeaderIfEmpty;
      // Footer
      leftButtonIcon = settings.leftButtonIcon;
      leftButtonLabel = settings.leftButtonLabel;
      leftButtonClosesWindow = settings.leftButtonClosesWindow;
      centerButtonIcon = settings.centerButtonIcon;
      centerButtonLabel = settings.centerButtonLabel;
      centerButtonClosesWindow = settings.centerButtonClosesWindow;
      rightButtonIcon = settings.rightButtonIcon;
      rightButtonLabel = settings.rightButtonLabel;
      rightButtonClosesWindow = settings.rightButtonClosesWindow;
      hideFooterIfEmpty = settings.hideFooterIfEmpty;
    }

    /// <summary>
    /// The event is raised before the manager is asked to close, so listeners run while the window
    /// and popupContent are still live.
    /// </summary>
    private void CloseButtonClick()
    {
      onCloseButtonClick.Invoke();
      MonoBehaviourSingleton<UIPopupManager>.Instance.Close(popupContent, Animation.Undefined);
    }

    /// <summary>
    /// The manager is asked to close only when leftButtonClosesWindow is set, so a button can act
    /// without dismissing the popup.
    /// </summary>
    private void LeftButtonClick()
    {
      onLeftButtonClick.Invoke();
      if (leftButtonClosesWindow)
        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(popupContent, Animation.Undefined);
    }

    /// <summary>
    /// Same as the left handler, gated by centerButtonClosesWindow.
    /// </summary>
    private void CenterButtonClick()
    {
      onCenterButtonClick.Invoke();
      if (centerButtonClosesWindow)
        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(popupContent, Animation.Undefined);
    }

    /// <summary>
    /// Same as the left handler, gated by rightButtonClosesWindow.
    /// </summary>
    private void RightButtonClick()
    {
      onRightButtonClick.Invoke();
      if (rightButtonClosesWindow)
        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(popupContent, Animation.Undefined);
    }

    /// <summary>
    /// The object is activated first because Unity cannot start a coroutine on an inactive
    /// GameObject, and the content hears OnOpen before any animation frame.
    /// </summary>
    public void Open(Animation animation = Animation.None)
    {
      gameObject.SetActive(true);
      popupContent.OnOpen();

      if (animation != Animation.None)
        StartCoroutine(Animate(animation, true));
    }
    /// <summary>
    /// With an animation, OnClose is deferred until the last frame of Animate; with None it runs
    /// immediately.
    /// </summary>
    public void Close(Animation animation = Animation.None)
    {
      if (animation != Animation.None)
        StartCoroutine(Animate(animation, false));
      else
        OnClose();
    }

    /// <summary>
    /// Deactivates the window, notifies the content, then fires onClose before removing all
    /// listeners, so subscribers get exactly this last call.
    /// </summary>
    private void OnClose()
    {
      gameObject.SetActive(false);
      popupContent.OnClose();
      onClose.Invoke();
      onClose.RemoveAllListeners();
      onCloseButtonClick.RemoveAllListeners();
      onLeftButtonClick.RemoveAllListeners();
      onCenterButtonClick.RemoveAllListeners();
      onRightButtonClick.RemoveAllListeners();

      // Pool the popup content
      if (MonoBehaviourSingleton<UIPopupManager>.Instance.activePopups.Contains(popupContent))
        MonoBehaviourSingleton<UIPopupManager>.Instance.activePopups.Remove(popupContent);
      // The count is taken after removal, so it is 0 when this was the last open popup, which
      // triggers onNoPopupActive and later closes the blocker.
      int activePopupsCount = MonoBehaviourSingleton<UIPopupManager>.Instance.activePopups.Count;
      if (activePopupsCount == 0)
        MonoBehaviourSingleton<UIPopupManager>.Instance.onNoPopupActive.Invoke();
      // The content goes back to the pool found from its own GameObject, and the window goes back
      // to the manager's popupWindowPool; popupContent is cleared between the two.
      ScriptableObjectSingleton<DORDANOR.Utilities.ObjectPooling.ObjectPoolManager>.Instance.GetObjectPoolFromGameObject(popupContent.gameObject).Deactivate(popupContent.gameObject, 0f);
      popupContent = null;
      MonoBehaviourSingleton<UIPopupManager>.Instance.popupWindowPool.Deactivate(gameObject, 0f);
      // With popups still open, the blocker moves just below the window of the last active entry.
      // Example: that window at sibling index 5 puts the blocker at 4, so it renders behind it.
      if (MonoBehaviourSingleton<UIPopupManager>.Instance.blockerPrefab == null)
        return;
      if (activePopupsCount == 0)
        MonoBehaviourSingleton<UIPopupManager>.Instance.blockerPrefab.Close();
      else
        MonoBehaviourSingleton<UIPopupManager>.Instance.blockerPrefab.transform.SetSiblingIndex(MonoBehaviourSingleton<UIPopupManager>.Instance.activePopups[activePopupsCount - 1].window.transform.GetSiblingIndex() - 1);
    }

    /// <summary>
    /// Runs a single open or close transition over windowAnimationDuration seconds of unscaled
    /// time, so it still runs at a time scale of zero; when closing, OnClose runs only after the last
    /// frame.
    /// </summary>
    private IEnumerator Animate(Animation animation, bool show)
    {
      // Elapsed time is recomputed from this start each frame, not accumulated, so a long frame
      // cannot push the timing off.
      var startTime = Time.unscaledTime;
      float elapsedTime = 0;
      bool canvasOverridePixelPerfect = false;
      bool canvasPixelPerfect = false;
      // The canvas pixel-perfect settings are saved and turned off while the window moves and
      // scales, then restored after the loop.
      if (canvas)
      {
        canvasOverridePixelPerfect = canvas.overridePixelPerfect;
        canvas.overridePixelPerfect = true;
        canvasPixelPerfect = canvas.pixelPerfect;
        canvas.pixelPerfect = false;
      }
      // Raycasts are off during the transition so clicks on a half-animated window are ignored;
      // they are turned back on at the end.
      if (windowCanvasGroup)
      {
        windowCanvasGroup.blocksRaycasts = false;
      }
      // Calculate start and end positions based on animation type.
      Vector2 openPosition = Vector2.zero;
      Vector2 closedPosition = Vector2.zero;

      switch (animation)
      {
        case Animation.ScaleBottom:
          closedPosition = new Vector2(window.anchoredPosition.x, -200);
          break;

        case Animation.ScaleTop:
          closedPosition = new Vector2(window.anchoredPosition.x, 200);
          break;
      }
      // A closed window is drawn at 70 percent scale and, when a CanvasGroup exists, at zero
      // alpha.
      Vector3 closedScale = new Vector3(0.7f, 0.7f, 0.7f);
      // With a zero or negative duration the loop body never runs and only the final restore steps
      // apply.
      var screenTransitionDuration = MonoBehaviourSingleton<UIPopupManager>.Instance.windowAnimationDuration;

      // t is elapsed divided by duration, and Lerp clamps it, so the frame past the duration lands
      // exactly on the end values. Example: duration 0.25 and elapsed 0.125 give t 0.5, so opening
      // shows scale 0.85, alpha 0.5 and, for ScaleBottom, y -100.
      while (elapsedTime < screenTransitionDuration)
      {
        elapsedTime = Time.unscaledTime - startTime;

        if (show)
          window.anchoredPosition = Vector2.Lerp(closedPosition, openPosition, elapsedTime / screenTransitionDuration);
        else
          window.anchoredPosition = Vector2.Lerp(openPosition, closedPosition, elapsedTime / screenTransitionDuration);

        if (show)
          window.localScale = Vector3.Lerp(closedScale, Vector3.one, elapsedTime / screenTransitionDuration);
        else
          window.localScale = Vector3.Lerp(Vector3.one, closedScale, elapsedTime / screenTransitionDuration);

        if (windowCanvasGroup)
        {
          if (show)
            windowCanvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsedTime / screenTransitionDuration);
          else
            windowCanvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsedTime / screenTransitionDuration);
        }

        // Waits one frame between steps; the first pass runs with elapsed near zero, so it shows
        // the start values.
        yield return null;
      }

      if (canvas)
      {
        canvas.overridePixelPerfect = canvasOverridePixelPerfect;
        canvas.pixelPerfect = canvasPixelPerfect;
      }
      // In both directions the final position is forced to (0.0001, 0.0001), overriding the last
      // interpolated value.
      window.anchoredPosition = new Vector2(0.0001f, 0.0001f);

      if (windowCanvasGroup)
      {
        windowCanvasGroup.blocksRaycasts = true;
      }

      // Only a closing transition hands off to OnClose, after raycasts and canvas settings have
      // been restored.
      if (!show)
        OnClose();
    }
    #endregion
  }
}
