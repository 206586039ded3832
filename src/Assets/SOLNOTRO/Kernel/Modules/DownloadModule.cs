/*
 * Offers a node's PDF and GPX links as QR codes and lets the user send them by mail to the
 * configured office address. SetData shows the module only when the node has a non-empty pdf or
 * gpx value, and remembers that node. The buttons then step through the QR, confirmation and
 * result windows via DisplayWindows. Sending runs in a coroutine that builds the mail body from
 * the same values. The SendMail callback switches to the success or failure view and records the
 * outcome in mailSent.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DownloadModule : MonoBehaviour, IModule
{
	/// <summary>
	/// True after the last send reported no error, false after it reported one.
	/// </summary>
	public bool mailSent;

    public RectTransform QRCodeAndButton_Window;
    public RectTransform validateSend_Window;
    public RectTransform final_Window;
    public RectTransform Success;
    public RectTransform Fail;
    public RectTransform Loader;
    public RectTransform UITouchMask;
    public Image PDF;
    public Image GPX;
    public Image Android;
    public Image iOS;
    public Text ValidateText;
    public Text SendingText;
    public Button mailButton;
    public Button backButton;
    public Button firstValidation;
    public Button validateButton;
    public Button cancelButton;
    public Button finishButton;

    private void Start()
    {
        mailButton.onClick.AddListener(() => OnMailButtonClik());
        backButton.onClick.AddListener(() => OnBackButtonClik());
        firstValidation.onClick.AddListener(() => OnFirstValidationButtonClik());
        validateButton.onClick.AddListener(() => OnValidateButtonClik());
        cancelButton.onClick.AddListener(() => OnCancelButtonClik());
        finishButton.onClick.AddListener(() => OnFinishButtonClik());
        // The confirmation button appears only when the office address is non-empty and contains
        // '@'.
        bool mailExist = !string.IsNullOrEmpty(ConfigurationManager.GetOfficeMail()) && ConfigurationManager.GetOfficeMail().Contains("@");
        firstValidation.gameObject.SetActive(mailExist);
    }
    public IEnumerator Setup(Style pStyle, System.Collections.Generic.List<DataNode> pNode = null)
    {
        UpdateLanguage();
        yield return null;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
    public bool SetMode(int pMode)
    {
        // Mode 0 enables the mail button and mode 1 disables it. Other modes leave it as it is,
        // and every mode returns true.
        switch (pMode)
        {
            case 0:
                mailButton.interactable = true;
                break;
            case 1:
                mailButton.interactable = false;
                break;
        }
        return true;
    }
    public void UpdateModule()
	{
	}

	/// <summary>
	/// Node whose links are shown and sent. A node without pdf or gpx hides the module but leaves
	/// this reference unchanged.
	/// </summary>
	DataNode mCurrentNode;
	public void UnsetData(DataNode pNode)
	{
		// Hides the module only when the given node is the one currently shown, compared with ==.
		if (mCurrentNode == pNode)
		{
			Deactivate();
		}
	}

    public void SetData(DataNode pNode)
    {
		// A key counts as present only when its entry exists and its value is non-empty.
		bool gpxInsteadMail = (pNode.ContentNode["gpx"] != null && !string.IsNullOrEmpty(pNode.ContentNode["gpx"].Value));
		bool pdfInsteadMail = (pNode.ContentNode["pdf"] != null && !string.IsNullOrEmpty(pNode.ContentNode["pdf"].Value));
		if (gpxInsteadMail || pdfInsteadMail)
		{
			mCurrentNode = pNode;
			// The images' parents are the QR containers, so each code shows only when its link
			// exists.
			GPX.transform.parent.gameObject.SetActive(gpxInsteadMail);
			PDF.transform.parent.gameObject.SetActive(pdfInsteadMail);
			if (pdfInsteadMail)
				PDF.sprite = Utils.StringToQRCode(pNode.ContentNode["pdf"].Value, Color.white, new Color(0.1f, 0.1f, 0.1f), 512);
			if (gpxInsteadMail)
				GPX.sprite = Utils.StringToQRCode(pNode.ContentNode["gpx"].Value, Color.white, new Color(0.1f, 0.1f, 0.1f), 512);
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

    #region Button Events
    private void OnMailButtonClik()
    {//Envoyer par mail 
        DisplayWindows(true, false, false, false);
    }

    private void OnBackButtonClik()
    {
        DisplayWindows(false, false, false, false);
    }

    private void OnFirstValidationButtonClik()
    {
        DisplayWindows(false, true, false, false);
    }

    /// <summary>
    /// Keeps the confirmation window open with the loader on. The loader hides the validate button
    /// and text and shows the sending text until SendMailResult switches to the final window.
    /// </summary>
    private void OnValidateButtonClik()
    {
        DisplayWindows(false, true, false, true);
        SendByMail();
    }

    private void OnCancelButtonClik()
    {
        // Returns to the QR window and stops any coroutine this behaviour started.
        DisplayWindows(true, false, false, false);
        StopAllCoroutines();
    }

    private void OnFinishButtonClik()
    {
        DisplayWindows(true, false, false, false);
    }
    #endregion


    /// <summary>
    /// pSuccess defaults to true, so every call that omits it shows Success and hides Fail. The
    /// touch mask shows while any of the three windows is open. The loader flag swaps the validate
    /// button and text for the sending text.
    /// </summary>
    private void DisplayWindows(bool pFirst, bool pValidate, bool pFinal, bool pLoader = false, bool pSuccess = true)
    {
        QRCodeAndButton_Window.gameObject.SetActive(pFirst);
        validateSend_Window.gameObject.SetActive(pValidate);
        final_Window.gameObject.SetActive(pFinal);
        Loader.gameObject.SetActive(pLoader);
        Success.gameObject.SetActive(pSuccess);
        Fail.gameObject.SetActive(!pSuccess);

        UITouchMask.gameObject.SetActive(pFirst | pValidate | pFinal);
        validateButton.gameObject.SetActive(!pLoader);
        ValidateText.gameObject.SetActive(!pLoader);
        SendingText.gameObject.SetActive(pLoader);
    }

    public void SendByMail()
    {
        if (mCurrentNode != null)
        {
            StartCoroutine(SendByMail_Coroutine(mCurrentNode.Url));
        }
        else
        {
            // Without a current node, the final window opens in its failure state.
            DisplayWindows(false, false, true, false, false);
        }
    }

	void SendMailResult(bool error)
	{
		if (!error)
		{
			DisplayWindows(false, false, true, false, true);
			mailSent = true;
		}
		else
		{
			DisplayWindows(false, false, true, false, false);
			mailSent = false;
		}
	}

	IEnumerator SendByMail_Coroutine(string url)
    {
        // The body is the pdf value, then a newline and the gpx value. With only gpx, it starts
        // with that newline; with neither, it stays empty.
        bool gpxInsteadMail = (mCurrentNode.ContentNode["gpx"] != null && !string.IsNullOrEmpty(mCurrentNode.ContentNode["gpx"].Value));
        bool pdfInsteadMail = (mCurrentNode.ContentNode["pdf"] != null && !string.IsNullOrEmpty(mCurrentNode.ContentNode["pdf"].Value));
		string body = "";
		if (gpxInsteadMail || pdfInsteadMail)
		{
			GPX.transform.parent.gameObject.SetActive(gpxInsteadMail);
			PDF.transform.parent.gameObject.SetActive(pdfInsteadMail);
			if (pdfInsteadMail)
				body += mCurrentNode.ContentNode["pdf"].Value;
			if (gpxInsteadMail)
				body += "\n" + mCurrentNode.ContentNode["gpx"].Value;
		}
		// The result arrives through SendMailResult. The node's Url is also reported to the
		// StatisticModule when one is registered.
		SendMail.Send(ConfigurationManager.GetOfficeMail(), mCurrentNode.Name, body, SendMailResult);

		//Statistiques
		StatisticModule statmod;
		if (BaseApplication.GetModule(out statmod))
			statmod.SendInfo(mCurrentNode.Url);

		yield return null;
    }

    public void UpdateLanguage()
    {
        // Each path is looked up by name under this object. If a path no longer matches the
        // hierarchy, Find returns null and the GetComponent call throws.
        transform.Find("ValidateSend_Window/Title (1)/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Title");
        transform.Find("ValidateSend_Window/ValidateButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Valid");
        transform.Find("ValidateSend_Window/CancelButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Cancel");
        transform.Find("ValidateSend_Window/ValidateText").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Message1");
        transform.Find("ValidateSend_Window/SendingText").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Message2");
        transform.Find("Final_Window/Title (2)/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Title");
        transform.Find("Final_Window/Success/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Success");
        transform.Find("Final_Window/Fail/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Fail");
        transform.Find("MailButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Download");
        transform.Find("QRCodeAndButton_Window/Title/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Download");
        transform.Find("QRCodeAndButton_Window/FirstValidation/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Send");
        transform.Find("QRCodeAndButton_Window/BackButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Back");
    }
}
