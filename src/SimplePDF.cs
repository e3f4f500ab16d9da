/*
 * Awake builds the PDF folder under persistentDataPath and the full output path, and Start
 * requests the image. Its callback, PrepareImage, decodes the bytes into a texture, re-encodes
 * them as JPEG at quality 100 and calls CreatePDF. CreatePDF and OpenPDF show any exception text
 * in t instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes a one-page PDF with a heading and an image loaded through PELVIREX.IO, then shows the
/// button that opens it.
/// </summary>
public class SimplePDF : MonoBehaviour
{
	public Button button;
	public Text t;
	private byte[] imageBytes;
	private Texture2D imageTex;
	private string attacName = "SimplePDF.pdf";
	private string catName = "PDF";

	void Awake()
	{
		catName = Path.Combine(Application.persistentDataPath, catName);
		if (!Directory.Exists(catName))
			Directory.CreateDirectory(catName);
		attacName = Path.Combine(catName, attacName);
	}

    void Start()
    {
        PELVIREX.IO.AddRequest("PIMG_2.png", PrepareImage);
    }

    private void PrepareImage(byte[] bytes, object o)
    {
        // LoadImage resizes the texture to the decoded image, so its width and height later match
        // it.
        imageTex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        ImageConversion.LoadImage(imageTex, bytes);
        imageTex.Apply();
		imageBytes = imageTex.EncodeToJPG (100);
        CreatePDF();
    }

    public void CreatePDF()
    {
        try
        {
            //Create the pdf
            sharpPDF.pdfDocument myDoc = new sharpPDF.pdfDocument("Sample Application", "Me", false);
            //create the page
            sharpPDF.pdfPage myPage = myDoc.addPage();
            myPage.addText("Test Driving", 10, 730, sharpPDF.Enumerators.predefinedFont.csTimes, 30, new sharpPDF.pdfColor(sharpPDF.Enumerators.predefinedColor.csWhite));
            // The image is drawn with the texture's own width and height.
            myPage.newAddImage(imageBytes, imageTex.width, imageTex.height, 2, 100);
            //save the pdf
            myDoc.createPDF(attacName);
            // The open button is shown only after the file is written without error.
            button.gameObject.SetActive(true);
        }
        catch (Exception err)
        {
            t.text = err.ToString();
        }
    }

    public void OpenPDF()
    {
        t.text = "open: " + attacName;
        try
        {
            AndroidJavaUti.URL.Open(attacName);
        }
        catch(Exception err)
        {
            t.text = err.ToString();
        }
    }

}
