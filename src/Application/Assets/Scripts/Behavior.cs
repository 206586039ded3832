/*
 * Builds the display settings of a tour from a JSON behavior node: template names and styles for
 * the main view, the breadcrumb and the menu items, plus a style and a geometry node for the world
 * and a raw functions node. The constructor first fills in defaults, then overrides them in
 * layers. A top-level style applies to every section, and each section's own entries then replace
 * it. Styles come from Style.CreateStyle with the data node, or from Style.GetStyle by name for
 * the defaults.
 */
using SimpleJSON;
using System;
using UnityEngine;

/**
 * \class Behavior
 * \brief Paramètre les comportements du tour d'ile, il défini entre autres, les templates ainsi que les styles des différents éléments
 * Adaptation des récupérations des données
 * -------------------------
 * Version 1.0
 * -------------------------
 * 
 */
public class Behavior
{
    private const string cMainKey = "main";
    private const string cBreadcrumbKey = "breadcrumb";
    private const string cMenuItemKey = "menu_item";
    private const string cWorldKey = "world";

    private const string cTemplateKey = "template";
    private const string cStyleKey = "style";
    private const string cGeometryKey = "geometry";
    private const string cFunctionsKey = "functions";


    public string MainTemplate { get; private set; }
    public Style MainStyle { get; private set; }

    public string BreadcrumbTemplate { get; private set; }
    public Style BreadcrumbStyle { get; private set; }

    public string MenuItemTemplate { get; private set; }
    public Style MenuItemStyle { get; private set; }

    /// <summary>
    /// Set only when a behavior node is given, to the world section's geometry entry; otherwise it
    /// keeps its default null.
    /// </summary>
    public JSONNode WorldNode { get; set; }
    public Style WorldStyle { get; set; }

    public JSONNode FunctionsNode { get; set; }

    /// <summary>
    /// Defaults must be set before any override, so any section or key absent from pBhvNode keeps
    /// its default.
    /// </summary>
    public Behavior(JSONNode pBhvNode, DataNode pDataNode)
    {
        // Default values
        InitWithDefaultValue();

        if (pBhvNode != null)
        {
            // If behavior node, override the default behavior
            Style lGlobalStyle = null;
            // The global style is used only when the top-level style entry converts to a non-empty
            // string. It is copied into all four styles so that later section entries can replace
            // it one section at a time.
            if (!string.IsNullOrEmpty(pBhvNode[cStyleKey]))
            {
                //gets the first style
                lGlobalStyle = Style.CreateStyle(pBhvNode[cStyleKey], pDataNode, "");
                MainStyle = lGlobalStyle;
                BreadcrumbStyle = lGlobalStyle;
                MenuItemStyle = lGlobalStyle;
                WorldStyle = lGlobalStyle;
            }


            // Main View
            if (pBhvNode[cMainKey] != null)
            {
                // Object form of a section: the template and the style are read separately, each
                // only when present.
                if (pBhvNode[cMainKey][cTemplateKey] != null)
                {
                    MainTemplate = pBhvNode[cMainKey][cTemplateKey].Value;
                }

                if (pBhvNode[cMainKey][cStyleKey] != null)
                {
                    MainStyle = Style.CreateStyle(pBhvNode[cMainKey][cStyleKey], pDataNode, cMainKey);
                }

                // String form of a section: the plain string becomes the template, and the style
                // goes back to the global style if there is one. For example, with {"style": s,
                // "main": "Grid"}, MainTemplate becomes Grid and MainStyle is built from s.
                if (pBhvNode[cMainKey] != null && !string.IsNullOrEmpty(pBhvNode[cMainKey].Value))
                {
                    MainTemplate = pBhvNode[cMainKey].Value;
                    if (lGlobalStyle != null)
                    {
                        MainStyle = lGlobalStyle;
                    }
                }
                    
            }

            // BreadcrumbMenu
            if (pBhvNode[cBreadcrumbKey] != null)
            {
                if (pBhvNode[cBreadcrumbKey][cTemplateKey] != null)
                {
                    BreadcrumbTemplate = pBhvNode[cBreadcrumbKey][cTemplateKey].Value;
                }

                if (pBhvNode[cBreadcrumbKey][cStyleKey] != null)
                {
                    BreadcrumbStyle = Style.CreateStyle(pBhvNode[cBreadcrumbKey][cStyleKey], pDataNode, cBreadcrumbKey);
                }

                if (pBhvNode[cBreadcrumbKey] != null && !string.IsNullOrEmpty(pBhvNode[cBreadcrumbKey].Value))
                {
                    BreadcrumbTemplate = pBhvNode[cBreadcrumbKey].Value;

                    if (lGlobalStyle != null)
                    {
                        BreadcrumbStyle = lGlobalStyle;
                    }
                }
            }

            // MenuItem
            if (pBhvNode[cMenuItemKey] != null)
            {
                if (pBhvNode[cMenuItemKey][cTemplateKey] != null)
                {
                    MenuItemTemplate = pBhvNode[cMenuItemKey][cTemplateKey].Value;
                }

                if (pBhvNode[cMenuItemKey][cStyleKey] != null)
                {
                    // The section name given to CreateStyle here is "menuItem", not the JSON key
                    // "menu_item".
                    MenuItemStyle = Style.CreateStyle(pBhvNode[cMenuItemKey][cStyleKey], pDataNode, "menuItem");
                }

                if (pBhvNode[cMenuItemKey] != null && !string.IsNullOrEmpty(pBhvNode[cMenuItemKey].Value))
                {
                    MenuItemTemplate = pBhvNode[cMenuItemKey].Value;
                    if (lGlobalStyle != null)
                    {
                        MenuItemStyle = lGlobalStyle;
                    }
                }
            }

            // World
            if (pBhvNode[cWorldKey] != null)
            {
                // The world has no template. Its style is world.style when present, else the
                // global style or the default style. Its geometry entry is kept as raw JSON.
                if(lGlobalStyle != null)
                {
                    WorldStyle = lGlobalStyle;
                }

                if (pBhvNode[cWorldKey][cStyleKey] != null)
                {
                    WorldStyle = Style.CreateStyle(pBhvNode[cWorldKey][cStyleKey], pDataNode, cWorldKey);
                }

                WorldNode = pBhvNode[cWorldKey][cGeometryKey];
            }

            // Functions
            FunctionsNode = pBhvNode[cFunctionsKey];
        }
    }

    /// <summary>
    /// Each default template name is also the name passed to Style.GetStyle, so each default style
    /// matches its template. The world has no template and uses the "default" style.
    /// </summary>
    private void InitWithDefaultValue()
    {
        MainTemplate = "SimpleListMenu";
        MainStyle = Style.GetStyle(MainTemplate);

        BreadcrumbTemplate = "NoBreadcrumb";
        BreadcrumbStyle = Style.GetStyle(BreadcrumbTemplate);

        MenuItemTemplate = "SimpleMenuItem";
        MenuItemStyle = Style.GetStyle(MenuItemTemplate);

        WorldStyle = Style.GetStyle("default");
    }
}
