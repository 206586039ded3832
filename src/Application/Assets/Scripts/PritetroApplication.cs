using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/**
*\~english
* @class PritetroApplication
* @brief The application of the kiosk: the canvas, the menu manager of the configured template and the season.
*
*\~french
* @class PritetroApplication
* @brief L'application de la borne : le canvas, le gestionnaire de menus du template configuré et la saison.
*/
public class PritetroApplication : BaseApplication
{
    protected override void InitApp()
    {
        // Canvas principal de l'interface
        GameObject lCanvasObj = new GameObject("MainCanvas");
        lCanvasObj.layer = 5;
        lCanvasObj.AddComponent<RectTransform>();
        MainCanvas = lCanvasObj.AddComponent<Canvas>();
        MainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        lCanvasObj.AddComponent<CanvasScaler>();
        lCanvasObj.AddComponent<GraphicRaycaster>();

        new GameObject("EventSystem").AddComponent<EventSystem>();

        // Gestionnaire de menus du template : "<template>Menu" (JalrobexMenu par défaut)
        string lTemplate = ConfigurationManager.GetTemplate();
        GameObject lMenuObj = new GameObject(lTemplate + "Menu");
        MenuMgr = (MenuManager)lMenuObj.AddComponent(System.Type.GetType(lTemplate + "Menu"));
    }

    protected override IEnumerator StartApp()
    {
        Season.selectedSeason = ConfigurationManager.GetSaison();
        WorldMng.SetMode(Season.selectedSeason == SeasonEnum.WINTER ? 3 : 2);
        yield return null;
    }
}
