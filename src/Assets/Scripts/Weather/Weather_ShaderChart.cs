using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Evlarel
{
    /// <summary>
    /// Graphe des températures : les points et les réglages sont confiés au matériau "Unlit/Weather_ShaderChart"
    /// qui trace la courbe ; les légendes des axes sont des Text créés sous la zone de rendu.
    /// </summary>
    public class Weather_ShaderChart : MonoBehaviour
    {
        public enum LineType { Linear, CubicSpline }
        public enum DrawLineType { DrawLine1, DrawLine3 }       ///< La courbe seule, ou avec les minimales et maximales

        public Material m_Material;
        public LineType m_LineType;
        public DrawLineType m_DrawLineType;
        public bool m_UseTransparency;
        public int m_XRes;                                      ///< Résolution du tracé
        public int m_YRes;
        public float m_TextDeltaX;                              ///< Décalage des légendes hors de la zone, en fraction de sa taille
        public float m_TextDeltaY;
        public int markersLabelsFontSize;
        public float m_RotX;                                    ///< Rotation des légendes de l'axe X (degrés)
        public RectTransform m_RenderingZone;
        public bool m_UseCurveReduction;                        ///< Retire les points alignés avec leurs voisins

        public List<Vector2> m_Positions = new List<Vector2>(); ///< Points de la courbe, dans [0, 1]
        public List<Vector2> m_PositionsMax = new List<Vector2>();
        public List<Vector2> m_PositionsMin = new List<Vector2>();
        public List<float> m_Pos = new List<float>();

        private float mXMin, mXMax, mYMin, mYMax;
        private int mSegmentsX, mSegmentsY;
        private List<GameObject> mCaptions = new List<GameObject>();
        private Texture2D mPointsTexture;

        public void SetAmplitud(float pXMin, float pXMax, float pYMin, float pYMax, int pSegmentsX, int pSegmentsY)
        {
            mXMin = pXMin;
            mXMax = pXMax;
            mYMin = pYMin;
            mYMax = pYMax;
            mSegmentsX = pSegmentsX;
            mSegmentsY = pSegmentsY;
            m_Material.SetVector("_Amplitude", new Vector4(pXMin, pXMax, pYMin, pYMax));
            m_Material.SetVector("_Segments", new Vector4(pSegmentsX, pSegmentsY, 0, 0));
        }

        /// <summary>
        /// Légendes des graduations : heures du jour sur l'axe X, valeurs sur l'axe Y.
        /// </summary>
        public void DrawCaptions(string pXUnit, string pYUnit)
        {
            foreach (GameObject lCaption in mCaptions)
            {
                Destroy(lCaption);
            }
            mCaptions.Clear();

            for (int i = 0; i <= mSegmentsX; i++)
            {
                float lFrac = (float)i / mSegmentsX;
                int lHour = Mathf.RoundToInt(mXMin + (mXMax - mXMin) * lFrac) % 24;
                RectTransform lCaption = AddCaption(lHour + pXUnit, new Vector2(lFrac, -m_TextDeltaY));
                lCaption.localEulerAngles = new Vector3(0, 0, m_RotX);
            }
            for (int j = 0; j <= mSegmentsY; j++)
            {
                float lFrac = (float)j / mSegmentsY;
                AddCaption(Mathf.RoundToInt(mYMin + (mYMax - mYMin) * lFrac) + pYUnit, new Vector2(-m_TextDeltaX, lFrac));
            }
        }

        private RectTransform AddCaption(string pText, Vector2 pAnchor)
        {
            GameObject lObject = new GameObject("Caption");
            lObject.layer = 5;
            mCaptions.Add(lObject);
            Text lText = lObject.AddComponent<Text>();
            lText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            lText.fontSize = markersLabelsFontSize;
            lText.alignment = TextAnchor.MiddleCenter;
            lText.text = pText;

            RectTransform lRt = lText.rectTransform;
            lRt.SetParent(m_RenderingZone, false);
            lRt.anchorMin = pAnchor;
            lRt.anchorMax = pAnchor;
            lRt.sizeDelta = new Vector2(markersLabelsFontSize * 4, markersLabelsFontSize * 1.5f);
            lRt.anchoredPosition = Vector2.zero;
            return lRt;
        }

        /// <summary>
        /// Confie les courbes au matériau : une texture d'une ligne par courbe (x, y de chaque point),
        /// la puce des points et les réglages du tracé.
        /// </summary>
        public void CreateTexture(Sprite pMarker, Color pMarkerColor)
        {
            List<Vector2>[] lCurves = { m_Positions, m_PositionsMax, m_PositionsMin };

            int lWidth = 0;
            foreach (List<Vector2> lCurve in lCurves)
            {
                lWidth = Mathf.Max(lWidth, lCurve.Count);
            }
            if (mPointsTexture != null)
            {
                Destroy(mPointsTexture);
            }
            mPointsTexture = new Texture2D(lWidth, lCurves.Length, TextureFormat.RGBAFloat, false);
            mPointsTexture.filterMode = FilterMode.Point;
            mPointsTexture.wrapMode = TextureWrapMode.Clamp;
            Color[] lPixels = new Color[lWidth * lCurves.Length];
            for (int c = 0; c < lCurves.Length; c++)
            {
                for (int i = 0; i < lCurves[c].Count; i++)
                {
                    lPixels[c * lWidth + i] = new Color(lCurves[c][i].x, lCurves[c][i].y, 0, 1);
                }
                m_Material.SetFloat("_PointsCount" + c, lCurves[c].Count);
            }
            mPointsTexture.SetPixels(lPixels);
            mPointsTexture.Apply();

            m_Material.SetTexture("_PointsTex", mPointsTexture);
            m_Material.SetFloat("_LineType", (float)m_LineType);
            m_Material.SetFloat("_DrawLineType", (float)m_DrawLineType);
            m_Material.SetFloat("_UseTransparency", m_UseTransparency ? 1 : 0);
            m_Material.SetVector("_Resolution", new Vector4(m_XRes, m_YRes, 0, 0));
            m_Material.SetColor("_MarkerColor", pMarkerColor);
            if (pMarker != null)
            {
                m_Material.SetTexture("_MarkerTex", pMarker.texture);
            }
        }
    }
}
