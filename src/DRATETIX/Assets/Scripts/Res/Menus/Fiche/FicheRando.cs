/*
 * Builds and animates a side sheet for one track DataNode. Init copies the node's JSON content
 * into child UI blocks, found by path or by component type. It also registers the node with the
 * simulation and download modules when they exist and shows its children as a 3D group. Each Set*
 * helper reads one or more FicheRandoData keys from CurrentData.ContentNode and either fills its
 * block or deactivates it when the key is absent. Photos and videos load in a coroutine one entry
 * per frame, so they appear after Init returns. OnOpen slides the sheet in from a -500 offset, and
 * OnClose slides it out, undoes the registrations Init made and destroys the GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

using UnityEngine.UI;

using Random = UnityEngine.Random;

/// <summary>
/// Displays one DataNode: CurrentData is set in Init and then read by every helper and by OnClose,
/// which uses it to unregister the same node.
/// </summary>
public class FicheRando : MonoBehaviour,  IMenu<FicheRandoStyle, FicheRandoData>
{
    public DataNode CurrentData {get;set;}
    public RectTransform RectTr {get;set;}
    /// <summary>
    /// Always false for this sheet.
    /// </summary>
    public bool IsPopup { get { return false;  } }
    public bool IsSelected { get; set; }
    /// <summary>
    /// Style passed to Init, kept for SetBalisage and for the media coroutine, which do not receive
    /// it from Init's arguments.
    /// </summary>
    private Style currentStyle;

    public virtual void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        // Calling Init again with the same node returns here, so the modules and the 3D group are
        // not registered a second time.
        if (CurrentData == pData)
            return;

        CurrentData = pData;
        currentStyle = pStyle;
        RectTr = GetComponent<RectTransform>();

        RectTr.SetParent(pParent);
        // Both offsets start at x = -500, the start point that OnOpen animates back to zero.
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        RectTr.localScale = Vector3.one;

        // Colors
        Color backgroundColor = pStyle.GetColor(FicheBaseStyle.FicheBackgroundColor);
        Color textColor = pStyle.GetColor(FicheBaseStyle.FicheTextColor);
        // The bloc title color comes from the node's behaviour main style rather than from pStyle,
        // unlike the two colors above.
        Color blocTitleColor = pData.Behaviour.MainStyle.GetColor(FicheBaseStyle.FicheTextBlocColor);

        GetComponentInChildren<Image>().color = backgroundColor;

        // Started before the blocks below are filled; it yields once per media entry, so the photo
        // or viewer is set up on later frames.
        StartCoroutine(SetPhotoAndVideo());


        // A missing "simulation" flag counts as true: only an explicit false keeps the track out
        // of the simulation module.
        DataNode track = pData;

        //show hide simulation
        if (track.FunctionNode["simulation"] == null || track.FunctionNode["simulation"].AsBool)
        {
            SimulationModule lModule;
            if (BaseApplication.GetModule(out lModule))
            {
                lModule.SetTrack(track);
            }
        }
        DownloadModule lDlModule;
        if (BaseApplication.GetModule(out lDlModule))
        {
            lDlModule.SetData(pData);
        }



  



        //FirstLine
        RectTransform firstLine;
        // FirstLine holds the markup, difficulty, bike type and trip type blocks, and SetBalisage
        // sizes its grid from how many of its children are active.
        firstLine = transform.Find("FirstLine").GetComponent<RectTransform>();
        // SetBalisage runs before SetDifficulty, SetTypeCyclo and SetTrajet, so its count of
        // active children does not reflect blocks those calls hide.
        SetBalisage(firstLine, pStyle);
        SetTitleAndDescription(textColor, pStyle);
        SetDifficulty(firstLine, pStyle);
        SetTypeCyclo(firstLine, pStyle);

        SetInfoBloc(blocTitleColor, pStyle);
        SetTrajet(firstLine,pStyle);

        // Each bloc is hidden when its content key is missing, and its title is a localized label.
        SetTitleAndTextBloc("Infos/TitleAndTextBloc_Departure", FicheRandoData.Departure.Value, LanguageManager.GetValue("FicheRando_StartPoint"), pStyle.GetColor(FicheBaseStyle.FicheTextColor));
        SetTitleAndTextBloc("Infos/TitleAndTextBloc_City", FicheRandoData.City.Value, LanguageManager.GetValue("FicheRando_City"), pStyle.GetColor(FicheBaseStyle.FicheTextColor));
        SetTitleAndTextBloc("Infos/TitleAndTextBloc_Topo", FicheRandoData.Topo.Value, LanguageManager.GetValue("FicheRando_Topo"), pStyle.GetColor(FicheBaseStyle.FicheTextColor));

        SetLabels(pStyle);

        // LE DP
        BaseApplication.GetInstance().Disp3D.AddGroup(CurrentData.Name, CurrentData.Children);
        // The group is added before its data is shown; OnClose hides the data and removes the
        // group in the reverse order, using the same name and children.
        BaseApplication.GetInstance().Disp3D.ShowData(CurrentData.Children, CurrentData.Name);

       

    }


    /// <summary>
    /// Fills the markup block from the "balisage" node, then picks the column count of the
    /// FirstLine grid.
    /// </summary>
    private void SetBalisage(Transform pFirstLine, Style pStyle)
    {
        BalisageBloc balisage = pFirstLine.GetComponentInChildren<BalisageBloc>();
        JSONNode markupNode = CurrentData.ContentNode[FicheRandoData.Markup.Value];

        // An absent or empty markup node hides the block.
        if (markupNode != null && markupNode.Count > 0)
        {
            string title = markupNode[FicheRandoData.MarkupTitle.Value];
            Sprite icon = null;
            Color color = Color.white;
            // Defaults are white and the Balisage_Type sprite of the Init style; both are replaced
            // only when the color keyword names an existing style.
            Sprite iconBackground = currentStyle.GetSprite(MarkupStyle.Balisage_Type);

            if (markupNode[FicheRandoData.MarkupColor.Value] != null)
            {
                // The color value is used as a style name, and an unknown name leaves the defaults
                // in place.
                Style markupStyle = Style.GetStyle(markupNode[FicheRandoData.MarkupColor.Value]);
                if (markupStyle != null) {
                    color = markupStyle.GetColor(MarkupStyle.Balisage_Color);
                    iconBackground = markupStyle.GetSprite(MarkupStyle.Balisage_Type);
                }
            }
            balisage.SetInfos(title, iconBackground, pStyle, icon, color);
        }
        else
        {
            balisage.gameObject.SetActive(false);
        }

		CustomGridLayout lCgl = pFirstLine.GetComponent<CustomGridLayout>();
		int lActiveCount = 0;
		for (int li=0; li < pFirstLine.childCount; li++)
		{
			if (pFirstLine.GetChild(li).gameObject.activeSelf)
				lActiveCount++;
		}
		// Exactly three active children give three columns; any other count, for example two or
		// four, gives two.
		if (lActiveCount == 3)
		{
			lCgl.constraintCount = 3;
		}
		else
		{
			lCgl.constraintCount = 2;
		}
    }

    private void SetTitleAndDescription(Color textColor, Style pStyle)
    {
        // The title comes from the node's name, not from the JSON content.
        Text title = transform.Find("TitleLine/Title").GetComponent<Text>();
        title.text = CurrentData.Name;
        title.color = textColor;

        string desc = CurrentData.ContentNode[FicheRandoData.DescriptionTrack.Value].Value;
        DescriptionBloc descBloc = GetComponentInChildren<DescriptionBloc>();
        descBloc.SetDescription(desc, pStyle);
        // An empty or missing description hides the block after it has been set.
        descBloc.gameObject.SetActive(!string.IsNullOrEmpty(desc));
    }

    private void SetDifficulty(Transform pFirstLine, Style pStyle)
    {
        DifficultyBloc difficulty = pFirstLine.GetComponentInChildren<DifficultyBloc>();
        JSONNode difficultyNode = CurrentData.ContentNode[FicheRandoData.Difficulty.Value];

        // Only a missing difficulty node hides the block.
        if (difficultyNode != null)
        {
            Sprite onS, offS;
            onS = pStyle.GetSprite(FicheRandoStyle.Notation);
            offS = pStyle.GetSprite(FicheRandoStyle.Notation_off);
        
            string title = difficultyNode[FicheRandoData.DifficultyTitle.Value];
            int val = difficultyNode[FicheRandoData.DifficultyValue.Value].AsInt;

            // The scale defaults to 4 when max_value is absent: a value of 3 with no max_value
            // passes val 3 and max 4, and with max_value 5 it passes max 5.
            int max = 4;
            if(difficultyNode[FicheRandoData.DifficultyMaxValue.Value] != null)
            {
                max = difficultyNode[FicheRandoData.DifficultyMaxValue.Value].AsInt;
            }

            difficulty.SetInfos(title, onS, offS, val, pStyle.GetColor(FicheBaseStyle.FicheTextColor), pStyle.GetColor(FicheBaseStyle.FicheBackgroundColor), max);
        }
        else
        {
            difficulty.gameObject.SetActive(false);
        }
    }

    private void SetTrajet(Transform pFirstLine, Style pStyle)
    {
        ImageAndTextBloc trajetIcon = pFirstLine.Find("TypeTrajet_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();

        // Trip icons come from the style named "BikeType", whatever style Init received.
        Style BikeTypeStyle = Style.GetStyle("BikeType");

        if (CurrentData.ContentNode[FicheRandoData.TripType.Value] != null)
        {
            Sprite sprite = null;
            string txt = LanguageManager.GetValue("TypeTrajet_Boucle");

            // Matching is exact and case-sensitive: "Aller" is one way, "Aller-retour" is out and
            // back, and any other value, including an empty one, is shown as a loop.
            switch (CurrentData.ContentNode[FicheRandoData.TripType.Value].Value)
            {
                case "Aller":
                    txt = LanguageManager.GetValue("TypeTrajet_Simple");
                    sprite = BikeTypeStyle.GetSprite(JourneyStyle.AllerSimple);
                    break;
                case "Aller-retour":
                    txt = LanguageManager.GetValue("TypeTrajet_AR");
                    sprite = BikeTypeStyle.GetSprite(JourneyStyle.AllerRetour);
                    break;
                default:
                    txt = LanguageManager.GetValue("TypeTrajet_Boucle");
                    sprite = BikeTypeStyle.GetSprite(JourneyStyle.Boucle);
                    break;
            }

            trajetIcon.SetInfos(sprite, txt, pStyle.GetColor(FicheBaseStyle.FicheBackgroundColor), pStyle.GetColor(FicheBaseStyle.FicheTextColor));
        }
        else
        {
            trajetIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds a text-to-icon map from the "labels" array and hands it to the label grid.
    /// </summary>
    void SetLabels(Style pStyle)
    {
        ImageAndTextGridBloc itgblocLabels = GetComponentInChildren<ImageAndTextGridBloc>();
        SimpleJSON.JSONNode lLabelNode = CurrentData.ContentNode[FicheRandoData.Labels.Value];
        Dictionary<string, Sprite> lLabels = new Dictionary<string, Sprite>();
        for (int li = 0; li < lLabelNode.Count; li++)
        {
            // Each label item is a style name, kept only if that style exists and defines both an
            // icon and a text.
            Style lStyle = Style.GetStyle(lLabelNode[li]);
            if (lStyle != null && lStyle.InfoExist(LabelStyle.Icon.Value) && lStyle.InfoExist(LabelStyle.Text.Value))
            {
                string lText = lStyle.GetString(LabelStyle.Text);
                // Label texts must differ, since Dictionary.Add throws on a repeated key.
                lLabels.Add(lText, lStyle.GetSprite(LabelStyle.Icon));
            }
        }
        itgblocLabels.SetInfos(lLabels, Color.white, pStyle.GetColor(FicheBaseStyle.FicheTextColor));
    }

    /// <summary>
    /// Shared by the departure, city and topo blocks: the path locates the bloc under this sheet,
    /// and contentNodeName is the JSON key whose value becomes its text.
    /// </summary>
    private void SetTitleAndTextBloc(string transformPath, string contentNodeName, string title, Color pTitleColor)
    {
        TitleAndTextBloc bloc;
        bloc = transform.Find(transformPath).GetComponent<TitleAndTextBloc>();
        if (CurrentData.ContentNode[contentNodeName] != null)
        {
            bloc.SetInfos(title, CurrentData.ContentNode[contentNodeName].Value, pTitleColor);
        }
        else
        {
            bloc.gameObject.SetActive(false);
        }
    }

    private void SetInfoBloc(Color TextBlocColor, Style pStyle)
    {
        InfosRandoBloc infoBloc;
        infoBloc = transform.GetComponentInChildren<InfosRandoBloc>();

        // The decimal point becomes a comma for display, so "12.5" becomes "12,5", and a value of
        // exactly "0" is treated as absent.
        string distance = CurrentData.ContentNode[FicheRandoData.Distance.Value].Value.Replace('.', ',');
        if (distance.Equals("0"))
            distance = "";

        // Falls back to the Track's own Distance with one decimal, only when the content gave
        // nothing and the map object is a Track with a non-zero distance.
        if (String.IsNullOrEmpty(distance) && CurrentData.MapObject is Track && ((Track)CurrentData.MapObject).Distance != 0)
            distance = ((Track)CurrentData.MapObject).Distance.ToString("0.0");

        string distanceUnit = "km";
        string duration = CurrentData.ContentNode[FicheRandoData.Duration.Value].Value;
        int v;
        // A duration that parses as an integer is replaced by the durationStr value: "150" gives
        // way to durationStr, while "2h30" is kept as it is.
        if (Int32.TryParse(duration, out v))
            duration = CurrentData.ContentNode[FicheRandoData.DurationStr.Value].Value;

        string altitudeGain = CurrentData.ContentNode[FicheRandoData.Elevation.Value].Value + "m";

        // With no elevation in the content, the gain is the Track's altitude range, rounded: max
        // 812.4 and min 301.0 give "511m".
        if( string.IsNullOrEmpty(CurrentData.ContentNode[FicheRandoData.Elevation.Value].Value.Trim())
            && CurrentData.MapObject != null
            && CurrentData.MapObject is Track)
        {
            altitudeGain = Mathf.RoundToInt((CurrentData.MapObject as Track).maxAltitude - (CurrentData.MapObject as Track).minAltitude) + "m";
        }
        // Only the unit is left when both sources were empty, so the value is cleared.
        if (altitudeGain == "m")
            altitudeGain = "";


        infoBloc.SetInfos(distance, distanceUnit, duration, altitudeGain);

        Color blocColor = pStyle.GetColor(FicheBaseStyle.FicheBlocColor);
        infoBloc.SetColor(blocColor, TextBlocColor);

    }

    private void SetTypeCyclo(Transform pFirstLine, Style pStyle)
    {
        ImageAndTextBloc veloIcon = pFirstLine.Find("TypeCyclo_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();

        // A missing type_velo key hides the block.
        if (CurrentData.ContentNode[FicheRandoData.BikeType.Value] != null)
        {
            Sprite sprite = null;
            string txt = LanguageManager.GetValue("TypeVelo_Cyclo"); ;
            string data = CurrentData.ContentNode[FicheRandoData.BikeType.Value].Value;
            // Only the exact value "VTT" selects the VTT text and icon; every other present value,
            // such as "Cyclo", shows the cyclo pair.
            if (data == "VTT")
            {
                txt = LanguageManager.GetValue("TypeVelo_VTT");
                sprite = pStyle.GetSprite(BikeTypeStyle.VTT);
            }
            else
            {
                txt = LanguageManager.GetValue("TypeVelo_Cyclo");
                sprite = pStyle.GetSprite(BikeTypeStyle.Cyclo);
            }

            veloIcon.SetInfos(sprite, txt, Color.white, pStyle.GetColor(FicheBaseStyle.FicheTextColor));
        }
        else
        {
            veloIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Collects textures and video references from the "images" array and from the url field of
    /// each "medias" item, classifying each entry through MediaManager, then chooses one of three
    /// layouts.
    /// </summary>
    IEnumerator SetPhotoAndVideo()
    {
        ImageViewer lViewer = GetComponentInChildren<ImageViewer>();
        RawImage lPhoto = transform.Find("Photo").GetComponent<RawImage>();

        List<string> lVideos = new List<string>();

        List<Texture2D> lImages = new List<Texture2D>();

        // pour les photos du données actuel 
        if (CurrentData.ContentNode[FicheServiceBaseData.Images.Value] != null)
        {
            for (int li = 0; li < CurrentData.ContentNode[FicheServiceBaseData.Images.Value].Count; li++)
            {
                JSONNode value = CurrentData.ContentNode[FicheServiceBaseData.Images.Value][li];
                if (MediaManager.GetInstance().IsVideo(value))
                {
                    lVideos.Add(MediaManager.GetInstance().GetVideo(value));
                }
                else
                {
                    lImages.Add(MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[FicheServiceBaseData.Images.Value][li].Value));
                }
                // Yields a frame after each entry, so a list of n items takes at least n frames.
                yield return null;
            }
        }

        if (CurrentData.ContentNode[FicheServiceBaseData.Medias.Value] != null)
        {
            for (int li = 0; li < CurrentData.ContentNode[FicheServiceBaseData.Medias.Value].Count; li++)
            {
                JSONNode value = CurrentData.ContentNode[FicheServiceBaseData.Medias.Value][li][FicheServiceBaseData.Medias_URL.Value];
                if (MediaManager.GetInstance().IsVideo(value))
                {
                    lVideos.Add(MediaManager.GetInstance().GetVideo(value));
                }
                else
                {
                    lImages.Add(MediaManager.GetInstance().GetTexture(value));

                }
                yield return null;
            }
        }

        // suppression des images null
        lImages = lImages.Where(img => img != null).ToList();
        // Entries that produced no texture or an empty video reference are dropped before the
        // layout is chosen.
        lVideos = lVideos.Where(video => !string.IsNullOrEmpty(video)).ToList();

        // GESTION DE L'AFFICHAGE
        if (lImages.Count == 1 && lVideos.Count == 0)
        {
            // Exactly one image and no video: the viewer is hidden and the photo is shown on its
            // own.
            lViewer.gameObject.SetActive(false);
            lPhoto.texture = lImages[0];
            lPhoto.gameObject.SetActive(true);
            LayoutElement le = lPhoto.gameObject.AddComponent<LayoutElement>();
            // Width is fixed at 500 and height keeps the aspect ratio in integer arithmetic: a
            // 1024 by 768 texture gives 500 * 768 / 1024 = 375.
            le.preferredHeight = 500 * lPhoto.texture.height / lPhoto.texture.width;
            le.preferredWidth = 500;
        }
        else if (lImages.Count>0 || lVideos.Count>0)
        {
            // Any other non-empty mix uses the viewer at a height of 281.
            lPhoto.gameObject.SetActive(false);
            lViewer.gameObject.SetActive(true);
            lViewer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 281);
            lViewer.SetItems(lImages, lVideos, currentStyle);
        }
        else
        {
            // With no media at all, both are hidden.
            lViewer.gameObject.SetActive(false);
            lPhoto.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Empty: selecting a node has no effect on this sheet.
    /// </summary>
    public void Select(DataNode pNode)
    {

    }

    /** DEBUT ANIMATIONS **/
    public IEnumerator OnOpen()
    {
        // Slides both offsets from x = -500 to zero over 0.2 seconds: after 0.1 seconds lTime is
        // 0.5 and the offset is -250.
        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            lTime = (Time.time - lStartTime) / .2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            yield return null;
        }
        // Sets the exact end position once the loop ends.
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Runs the reverse slide over 0.2 seconds, then undoes Init's module and 3D registrations for
    /// CurrentData and destroys this GameObject.
    /// </summary>
    public IEnumerator OnClose()
    {
        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            lTime = (Time.time - lStartTime) / .2f;
            RectTr.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            RectTr.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            yield return null;
        }
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        SimulationModule lModule;
        if (BaseApplication.GetModule(out lModule))
        {
            // Called whenever the module exists, even if Init skipped SetTrack because simulation
            // was false.
            lModule.UnsetTrack(CurrentData);
        }
        DownloadModule lDlModule;
        if (BaseApplication.GetModule(out lDlModule))
        {
            lDlModule.UnsetData(CurrentData);
        }
        // LE DP
        BaseApplication.GetInstance().Disp3D.HideData(CurrentData.Children, CurrentData.Name);
        BaseApplication.GetInstance().Disp3D.RemoveGroup(CurrentData.Name, CurrentData.Children);

        // The sheet is destroyed at the end of closing, so opening it again needs a new instance
        // and a new Init.
        Destroy(gameObject);
        yield return null;
    }
    /// <summary>
    /// Empty: deselecting a node has no effect on this sheet.
    /// </summary>
    public void Deselect(DataNode pNode)
    {
        
    }

    /** FIN ANIMATIONS **/
}
