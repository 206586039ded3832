/*
 * Builds one menu row showing a name, an optional info text and an image, all laid out from a
 * style dictionary. Two InfosEnum subclasses declare the style keys and the one content key the
 * row reads. Init finds the child objects and fills in texts and colours. OnOpen then sizes the
 * row and its children, loads the sprite (from the style or from the node's content images) and
 * adds a separator. Select and Deselect flip IsSelected and swap the Button colour block between
 * the highlight colour and white, also switching the node's map object mode. Init must run before
 * OnOpen, which reads the style, RectTr and child references stored by Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/**
* Style:
     "ImageAndTextMenuItem": {
        "ImageAndTextMenuItem_image": "JeuSVG/Pente/Pente11",//image en resource
        "ImageAndTextMenuItem_useImageContent": "true",//si vrai on utilise l'image dans content.images.
        "ImageAndTextMenuItem_imageColor":"#9900FFFF",//couleur de l'image sous forme de référence (#AARRVVBB)
        "ImageAndTextMenuItem_height":"50",//hauteur de l'item
        "ImageAndTextMenuItem_padding_image": [10,10,10,10],//padding de l'image dans l'item (left, top, right, bottom)
        "ImageAndTextMenuItem_padding_text": [10,10,10,10],//padding du text dans l'item (left, top, right, bottom)
        "ImageAndTextMenuItem_padding_textInfo": [10,10,10,10],//padding du text info dans l'item (left, top, right, bottom)
        "ImageAndTextMenuItem_infoKey":"Duration"//clé servant a afficher le second text
        "ImageAndTextMenuItem_textStyle":"TextMenuItemL",//réference sur le style du text
        "ImageAndTextMenuItem_textInfoStyle":"BackText"//réference sur le style du text pour l'info
      },
*/
public class ImageAndTextMenuItemStyle : InfosEnum
{
    /// <summary>
    /// Both this class and ImageAndTextMenuItemData return the same reference name; only
    /// GetEnumType tells the style keys from the data keys.
    /// </summary>
    public override string GetRefClassName()
    {
        return "ImageAndTextMenuItem";
    }
    
    public override InfosEnum.EnumerationType GetEnumType()
    {
        return InfosEnum.EnumerationType.Style;
    }

    public override MenuType GetMenuType()
    {
        return MenuType.MenuItem;
    }

    public ImageAndTextMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// Each static instance pairs a style key string with its expected value type and a
    /// description, and Init and OnOpen pass these instances to the Style getters.
    /// </summary>
    public static ImageAndTextMenuItemStyle Image = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_image", InfosType.Image, "Référence de l'image");
    public static ImageAndTextMenuItemStyle ImageInContent = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_useImageContent", InfosType.Boolean, "Si vrai on utilise l'image du content");

    public static ImageAndTextMenuItemStyle Image_Color = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_imageColor", InfosType.Color, "Couleur de l'image");
    public static ImageAndTextMenuItemStyle Height = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_height", InfosType.Integer, "Hauteur de l'item");
    /// <summary>
    /// OnOpen adds the margin's top and bottom to the row height and also subtracts the margin from
    /// every child's offsets, so the margin enlarges the row instead of shrinking its content.
    /// </summary>
    public static ImageAndTextMenuItemStyle Item_Margin = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_margin", InfosType.Vector4, "Margin de l'item (left, top, right, bottom),utilisé pour ajouter de l'espace au dessus et en dessous");
    public static ImageAndTextMenuItemStyle Image_Padding = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_padding_image", InfosType.Vector4, "Padding de l'image dans l'item (left, top, right, bottom)");
    /// <summary>
    /// OnOpen reads this key by comparing its string form, lowercased, to "true".
    /// </summary>
    public static ImageAndTextMenuItemStyle ImageFit = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_imageFit", InfosType.Boolean, "Si vrai, l'image est redimensionnée pour prendre toute la zone d'image cela zoom donc dans l'image et coupe les bords. Si faux l'image conserve son ratio,, des bords vides seront alors apparent");
    public static ImageAndTextMenuItemStyle Text_Padding = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_padding_text", InfosType.Vector4, "Padding du Text dans l'item (left, top, right, bottom)");
    public static ImageAndTextMenuItemStyle TextInfo_Padding = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_padding_textInfo", InfosType.Vector4, "Padding du Text d'info dans l'item (left, top, right, bottom)");
    /// <summary>
    /// Names a field of the node's ContentNode whose string value becomes the info text.
    /// </summary>
    public static ImageAndTextMenuItemStyle TextInfo_Key = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_infoKey", InfosType.String, "Clé servant a afficher le second text");
    public static ImageAndTextMenuItemStyle TextStyle = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_textStyle", InfosType.String, "Réference sur le style du text");
    public static ImageAndTextMenuItemStyle TextInfoStyle = new ImageAndTextMenuItemStyle("ImageAndTextMenuItem_textInfoStyle", InfosType.String, "Réference sur le style du text pour l'info");
}


public class ImageAndTextMenuItemData : InfosEnum
{
    public override string GetRefClassName()
    {
        return "ImageAndTextMenuItem";
    }
    
    public override InfosEnum.EnumerationType GetEnumType()
    {
        return InfosEnum.EnumerationType.Data;
    }

    public override MenuType GetMenuType()
    {
        return MenuType.MenuItem;
    }

    public ImageAndTextMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// Content key whose array supplies the image url; only its first entry is used, and only when
    /// ImageInContent is true.
    /// </summary>
    public static ImageAndTextMenuItemData Image = new ImageAndTextMenuItemData("images", InfosType.ImageArray, "Image utilisée si ImageAndTextMenuItem_useImageContent est vrai");
}

/// <summary>
/// Expects children named ItemName, ItemInfo and ImageMask/Image, and Image and Button components
/// on its own object; if a child is missing, the Find in Init returns null and the GetComponent
/// call on it throws.
/// </summary>
public class ImageAndTextMenuItem : MonoBehaviour, IMenu<ImageAndTextMenuItemStyle, ImageAndTextMenuItemData>
{
    protected Image mImg;
    protected RectTransform mImgMask;
    protected Image mBackground;
    protected Text mNameTxt;
    protected Text mInfoTxt;
    protected Style currentStyle;
    /// <summary>
    /// Created once and reused, because CreateSeparator instantiates only while this is still null.
    /// </summary>
    GameObject separator;
    public DataNode CurrentData { get; set; }

    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    public bool IsPopup
    {
        get
        {
            return false;
        }
    }

    public bool IsSelected
    {
        get; set;
    }

    /// <summary>
    /// Stores the node and style, resolves child references, and fills texts and colours; sizing
    /// and the image are left to OnOpen.
    /// </summary>
    public void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        CurrentData = pData;
        currentStyle = pStyle;

        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mInfoTxt = transform.Find("ItemInfo").GetComponent<Text>();
        mBackground = GetComponent<Image>();
        mImgMask = transform.Find("ImageMask").GetComponent<RectTransform>();
        mImg = transform.Find("ImageMask/Image").GetComponent<Image>();

        Url = pData.Url;
        mNameTxt.text = pData.Name;
        // The info text shows only when the style defines a non-empty key and the content holds a
        // non-empty string under it; otherwise its object is hidden. Example: key "Duration" with
        // value "3 min" shows "3 min", while an empty value hides the text.
        if (currentStyle.InfoExistAndNotNullOrEmpty(ImageAndTextMenuItemStyle.TextInfo_Key))
        {
            var key = currentStyle.GetString(ImageAndTextMenuItemStyle.TextInfo_Key);
            if (!string.IsNullOrEmpty((string)CurrentData.ContentNode[key]))
            {
                mInfoTxt.text = (string)CurrentData.ContentNode[key];
            }
            else
            {
                mInfoTxt.gameObject.SetActive(false);
            }
        }
        else
        {
            mInfoTxt.gameObject.SetActive(false);
        }

        // Colours are read with SimpleMenuItemStyle keys, shared with SimpleMenuItem. Button
        // colour tints multiply the target graphic's colour, so white in every state leaves it
        // unchanged until Select replaces the block.
        mBackground.color = pStyle.GetColor(SimpleMenuItemStyle.BackgroundColor);
        Color colorH = pStyle.GetColor(SimpleMenuItemStyle.HighlightColor);
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        cb.pressedColor = Color.white;
        cb.selectedColor = Color.white;
        GetComponent<Button>().colors = cb;

        mImg.color = currentStyle.GetColor(ImageAndTextMenuItemStyle.Image_Color);

        // A style name that resolves to no style leaves the text as it was in the prefab.
        var textStyle = Style.GetStyle(currentStyle.GetString(ImageAndTextMenuItemStyle.TextStyle));
        if (textStyle != null)
        {
            textStyle.ApplyOnText(mNameTxt, true);
        }

        var textInfoStyle = Style.GetStyle(currentStyle.GetString(ImageAndTextMenuItemStyle.TextInfoStyle));
        if (textInfoStyle != null)
        {
            textInfoStyle.ApplyOnText(mInfoTxt, true);
        }
    }

    /// <summary>
    /// The first yield waits one frame before any layout is done.
    /// </summary>
    public IEnumerator OnOpen()
    {
        yield return null;
        Vector4 margin = currentStyle.GetVec4(ImageAndTextMenuItemStyle.Item_Margin);
        // Margin and padding are (left, top, right, bottom). Example: Height 50 and margin
        // (0,5,0,5) give a 60 unit row, and each child's vertical offsets then exclude those 5
        // units at top and bottom.
        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, currentStyle.GetInteger(ImageAndTextMenuItemStyle.Height) + margin.y + margin.w);

        Vector4 padding = currentStyle.GetVec4(ImageAndTextMenuItemStyle.Image_Padding);
        // offsetMin takes left and bottom and offsetMax takes the negated right and top, insetting
        // each child from its anchors by padding plus margin.
        mImgMask.offsetMin = new Vector2(padding.x + margin.x, padding.w + margin.w);
        mImgMask.offsetMax = new Vector2(-padding.z - margin.z, -padding.y - margin.y);

        padding = currentStyle.GetVec4(ImageAndTextMenuItemStyle.Text_Padding);
        mNameTxt.rectTransform.offsetMin = new Vector2(padding.x + margin.x, padding.w + margin.w);
        mNameTxt.rectTransform.offsetMax = new Vector2(-padding.z - margin.z, -padding.y - margin.y);

        padding = currentStyle.GetVec4(ImageAndTextMenuItemStyle.TextInfo_Padding);
        mInfoTxt.rectTransform.offsetMin = new Vector2(padding.x + margin.x, padding.w + margin.w);
        mInfoTxt.rectTransform.offsetMax = new Vector2(-padding.z - margin.z, -padding.y - margin.y);

        // Utils.FitRectTr receives the image and its mask before any sprite is assigned below.
        if (currentStyle.GetString(ImageAndTextMenuItemStyle.ImageFit).ToLower() == "true")
        {
            Utils.FitRectTr(mImg, mImgMask);
        }
        // Waits another frame, then assigns the style sprite, which stays as the image unless the
        // content image replaces it.
        yield return null;
        mImg.sprite = currentStyle.GetSprite(ImageAndTextMenuItemStyle.Image);

        // The content image is used only when ImageInContent reads "true" and the node's images
        // array is non-empty. Only the first url is fetched through MediaManager, and the
        // coroutine waits for that load to finish.
        if (currentStyle.GetString(ImageAndTextMenuItemStyle.ImageInContent).ToLower() == "true" && CurrentData.ContentNode[ImageAndTextMenuItemData.Image.Value].Count > 0)
        {
            string url = (string)CurrentData.ContentNode[ImageAndTextMenuItemData.Image.Value][0];
            yield return StartCoroutine(TexturesUtils.SpriteFromFile_Coroutine(MediaManager.GetInstance().GetFile(url), mImg));
        }

        // The separator is created last, after any image load has completed.
        CreateSeparator();
    }

    /**
    * Evenement permettant la sélection de l'élèment
    */
    public void Select(DataNode pNode)
    {
        // Returns early when already selected, so repeated calls leave colours and map mode
        // untouched.
        if (IsSelected)
        {
            return;
        }
        IsSelected = true;
        Color colorH = new Color(204F / 255F, 204F / 255F, 204F / 255F);//lightgray
        // Every button state gets the highlight colour, so the row stays tinted whether idle,
        // hovered or pressed.
        colorH = currentStyle.GetColor(SimpleMenuItemStyle.HighlightColor);
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = colorH;
        cb.highlightedColor = colorH;
        cb.pressedColor = colorH;
        cb.selectedColor = colorH;
        GetComponent<Button>().colors = cb;
        // A node with a map object is set to mode 1 here and back to mode 0 in Deselect.
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(1);
        }
    }

    /**
    * Evenement permettant de déselectionner.
    */
    public void Deselect(DataNode pNode)
    {
        // Mirrors Select: returns early unless selected, then restores white in every button
        // state.
        if (!IsSelected)
        {
            return;
        }
        IsSelected = false;
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        cb.pressedColor = Color.white;
        cb.selectedColor = Color.white;
        GetComponent<Button>().colors = cb;
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(0);
        }
    }
    public virtual IEnumerator OnClose()
    {
        yield return null;
    }

    /// <summary>
    /// Instantiates the Separator prefab from Resources only on the first call and parents it to
    /// the row. On every call it zeroes the separator's position and offsets, sets its height to 1
    /// and takes its colour from the style.
    /// </summary>
    protected void CreateSeparator()
    {
        if (separator == null)
        {
            var go = GameObject.Instantiate(Resources.Load<GameObject>("Separator"));
            go.transform.SetParent(transform);
            separator = go;
        }
        RectTransform rtr = separator.GetComponent<RectTransform>();
        rtr.anchoredPosition3D = Vector3.zero;
        rtr.offsetMin = Vector2.zero;
        rtr.offsetMax = Vector2.zero;
        rtr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1);
        separator.GetComponent<Image>().color = currentStyle.GetColor(SimpleMenuItemStyle.SeparatorColor);
    }
}
