/*
 * Rewrites the table view named "dQ Messages" on the explorer's current folder so it shows the
 * confidence-level and spam-type properties as columns and groups messages. CustomizeModusView
 * finds or creates that view and stops if its XML already mentions both property names. Otherwise
 * it edits a parsed copy of the view XML through the private helpers, writes the result back to
 * View.XML and calls Apply. Every helper works on the same XElement root, so the order of the
 * calls sets the order of the appended column and groupby elements. The second class adds logging
 * shortcuts that tag each entry with ClientManager.This, the category name and a severity.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Bratatra.dQ.Client.Properties;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Redemption;
using System.Collections;

namespace Bratatra.dQ.Client.Extensions
{
    static class ExplorerExtension
    {

        #region Public methodes

        /// <summary>
        /// Customize the Modus Client view.
        /// </summary>
        /// <param name="pExplorer">Explorer object (window) to be customized.</param>
        public static void CustomizeModusView(this Outlook.Explorer pExplorer)
        {
            // Any failure in finding, parsing or rewriting the view is caught below and only
            // logged, so the folder keeps whatever view state was reached before the exception.
            try
            {
                Outlook.View lView = GetOrCreateDqView(pExplorer);

                // The XML is read before Reset, so the edits below start from the view's layout as
                // it was, not from the reset one.
                string lXMLString = lView.XML;  

                // Both property names must appear somewhere in the raw XML; a view that contains
                // only one of them is customized again.
                if (ModusViewCustomizedAlready(lXMLString))
                {
                    return;
                }

                XDocument lXDocument = XDocument.Parse(lXMLString);
                // Element returns null if the root is not named view, in which case the first
                // helper throws and the catch logs it.
                XElement viewElement = lXDocument.Element("view");

                // Stop the view from being autopopulated
                lView.Reset();

                removeExtraColumns(viewElement);
                // When IsOutlook2003 is false, the view is grouped by the confidence-level
                // property and no separate probability column is added; on Outlook 2003 a
                // probability column is added and grouping uses the entity tag property instead.
                if (IsNotOutlook2003())
                {
                    GroupByProbabilityColumn(viewElement);
                }
                else
                {
                    AddProbabilityColumn(viewElement);
                    GroupByEntityTag(viewElement);
                }
                // The type, subject and size steps run for every version; a Subject or Size column
                // without a width child throws, which the catch below logs.
                AddTypeColumn(viewElement);
                CustomizeSubjectColumnWidth(viewElement);
                CustomizeSizeColumnWidth(viewElement);

                // Reapply the modified view
                lView.XML = viewElement.ToString();
                // Only the root element is serialized back, without any XML declaration the parsed
                // string had, and Apply makes the rewritten view the one shown.
                lView.Apply();

            }
            catch (Exception lException)
            {
                LogManager.This.PostError(LogCategoryType.Explorer, "Exception while Adding Spam-Type Column", lException);
            }
        }
        #endregion

        /// <summary>
        /// Overwrites the first sort key of the view. The existing orderby/order element must
        /// already have heading, prop, type and sort children, since Element returns null otherwise
        /// and the assignment throws. Only the first order element is changed, the sort type is
        /// always set to string, and the view is written back and applied at once.
        /// GetOrCreateDqView calls it with the confidence-level heading and property and "asc".
        /// </summary>
        private static void OrderBy(Outlook.View dQView, string heading, string prop, string direction)
        {
              string xml=dQView.XML;
              XDocument xDocument = XDocument.Parse(xml);

              XElement element = xDocument.Element("view");
               
              XElement order = element.Element("orderby").Element("order");
              order.Element(ElementHeading).Value=heading;
              order.Element("prop").Value = prop;
              order.Element("type").Value = "string";
              order.Element("sort").Value = direction; 
              
              dQView.XML = element.ToString();
              dQView.Apply();
        }
        /// <summary>
        /// Check if the view is customized already.
        /// </summary>
        /// <param name="lXMLString">Current view xml string.</param>
        private static bool ModusViewCustomizedAlready(string lXMLString)
        {
            // Plain substring search on the whole XML, so a property name appearing in any
            // element, whether column, groupby or order, counts.
            return lXMLString.Contains(MAPIConst.PropertyConfidenceLevelName) && lXMLString.Contains(MAPIConst.PropertySpamTypeName);
        }


        /// <summary>
        /// Retruns the dQ view
        /// </summary>
        private static Outlook.View GetOrCreateDqView(Outlook.Explorer pExplorer)
        {
            // Looking the view up first keeps repeated calls from adding another view with the
            // same name.
            Outlook.View lView=GetDQView(pExplorer);

            if (lView == null)
            {
                // The view is created as a table view saved on this folder for everyone; the
                // return value of Views.Add is ignored and the view is found again by name.
                pExplorer.CurrentFolder.Views.Add(DqViewName,Outlook.OlViewType.olTableView,Outlook.OlViewSaveOption.olViewSaveOptionThisFolderEveryone);
                lView = GetDQView(pExplorer);
                // Only a newly created view gets automatic grouping turned off and the ascending
                // confidence-level sort; an existing view keeps its own settings.
                SetDefaultArrangement(lView);
                OrderBy(lView, Bratatra.dQ.Client.Properties.Resources.ColumnConfidenceLevel , MAPIConst.PropertyConfidenceLevelName , "asc");
            }

            // Apply runs in both paths, so the dQ view is the active one before CustomizeModusView
            // reads its XML.
            lView.Apply();            
            return lView;
        }

        /// <summary>
        /// Turns off automatic grouping by setting arrangement/autogroup to 0 when that child
        /// exists. A view XML without an arrangement element throws, since Element returns null.
        /// The view is written back and applied at once, so the OrderBy call that follows parses
        /// XML that already includes this change.
        /// </summary>
        private static void SetDefaultArrangement(Outlook.View dQView)
        {
            string xml = dQView.XML;
            XDocument xDocument = XDocument.Parse(xml);          
             
            XElement element = xDocument.Element("view");
            XElement arrangement = element.Element("arrangement").Element("autogroup");
            if (arrangement != null)
            {
                arrangement.Value = "0";
            }
            dQView.XML = element.ToString();
            dQView.Apply();
        }


        /// <summary>
        /// Get dq view
        /// </summary>
        private static Outlook.View GetDQView(Outlook.Explorer pExplorer)
        {
            // Views are copied into a list so List.Find can be used. The name match is exact and
            // case-sensitive, and null is returned when no view has it, which GetOrCreateDqView
            // uses to decide whether to create one.
            List<Outlook.View> lViews = new List<Outlook.View>(pExplorer.CurrentFolder.Views.Cast<Outlook.View>());
            return lViews.Find(x => x.Name== DqViewName);
        }
        

        /// <summary>
        /// Customize the size of the subject column, width changed to 600
        /// </summary>
        /// <param name="pViewElement">Element containing columns info.</param>
        private static void CustomizeSubjectColumnWidth(XElement pViewElement)
        {
            // Descendants searches at any depth, unlike the Elements lookups in the other helpers.
            // The heading is upper-cased before comparing, so Subject and subject both match.
            IEnumerable<XElement> lColumnElements = pViewElement.Descendants(ElementColumn);
            string lTagValue = string.Empty;
            foreach (XElement lColumnElement in lColumnElements)
            {
                //Columns without a heading are skipped.
                if ((lColumnElement.Element(ElementHeading) != null) && (lColumnElement.Element(ElementHeading).Value.ToUpper().Equals("SUBJECT")))
                {
                    lColumnElement.Element("width").Value = "600";
                }
            }
        }

        /// <summary>
        /// Same search as CustomizeSubjectColumnWidth, but for a heading of Size in any case, and
        /// the width is set to 50.
        /// </summary>
        private static void CustomizeSizeColumnWidth(XElement pViewElement)
        {
            IEnumerable<XElement> lColumnElements = pViewElement.Descendants(ElementColumn);
            string lTagValue = string.Empty;
            foreach (XElement lColumnElement in lColumnElements)
            {
                //Columns without a heading are skipped.
                if ((lColumnElement.Element(ElementHeading) != null) && (lColumnElement.Element(ElementHeading).Value.ToUpper().Equals("SIZE")))
                {
                    lColumnElement.Element("width").Value = "50";
                }
            }
        }

        /// <summary>
        /// Appends a confidence-level column as the last child of the view element unless a direct
        /// column already has the heading Probability, compared without case. The check uses that
        /// literal, while the heading of the new column comes from Resources.ColumnConfidenceLevel.
        /// </summary>
        private static void AddProbabilityColumn(XElement pViewElement)
        {
            if (IsCustomColumnAdded(pViewElement, "Probability"))
            {
                return;
            }

            pViewElement.Add(
               new XElement("column",
               new XElement(ElementHeading, Bratatra.dQ.Client.Properties.Resources.ColumnConfidenceLevel),
               new XElement("prop", MAPIConst.PropertyConfidenceLevelName),
               new XElement("type", "string"),
               new XElement("width", "60"),
               new XElement("style", "padding-left:3px;;text-align:left"),
               new XElement("editable", "0"),
               new XElement("displayformat", "1")));
        }

        /// <summary>
        /// Same pattern as AddProbabilityColumn, for the spam-type property. The check looks for a
        /// direct column headed Type, and the heading written comes from Resources.ColumnType.
        /// </summary>
        private static void AddTypeColumn(XElement element)
        {
            // type the type column had already been added, don't add again
            if (IsCustomColumnAdded(element, "Type"))
            {
                return;
            }

            element.Add(
               new XElement("column",
               new XElement(ElementHeading, Bratatra.dQ.Client.Properties.Resources.ColumnType),
               new XElement("prop", MAPIConst.PropertySpamTypeName),
               new XElement("type", "string"),
               new XElement("width", "60"),
               new XElement("style", "padding-left:3px;;text-align:left"),
               new XElement("editable", "0"),
               new XElement("displayformat", "1")));
        }

        /// <summary>
        /// Makes the group-by pane visible. Every direct groupbywell child is set to 1, or one is
        /// appended when none exists.
        /// </summary>
        private static void DisplayGroupByPane(XElement root)
        {
            var lGroupByWells = root.Elements("groupbywell").ToList();
            // if the element groupbywell is not found, add it.  if it's there make sure it's there.
            if (lGroupByWells.Count == 0)
            {
                root.Add(new XElement("groupbywell", "1"));
            }
            else
            {
                lGroupByWells.ForEach(delegate(XElement x) { x.Value = "1"; });
            }
        }

        /// <summary>
        /// Shows the group-by pane first, then appends a grouping on the confidence-level property
        /// under the heading Probability.
        /// </summary>
        private static void GroupByProbabilityColumn(XElement element)
        {
            DisplayGroupByPane(element);
            GroupBy(element, "Probability", MAPIConst.PropertyConfidenceLevelName);
        }

        private static void GroupByEntityTag(XElement element)
        {
            // unfortunately there isn't a Redemption constant for the entity tag property name
            GroupBy(element, "Entity Tag", "DAV:getetag");
        }

        /// <summary>
        /// Appends a new groupby element with one ascending string order; existing groupby elements
        /// stay in place, so the new one follows any already in the view XML.
        /// </summary>
        private static void GroupBy(XElement element, string heading, string prop)
        {
            element.Add(
               new XElement("groupby",
                  new XElement("order",
                     new XElement(ElementHeading, heading),
                     new XElement("prop", prop),
                     new XElement("type", "string"),
                     new XElement("sort", "asc"))));
        }

        #region Constants

        /// <summary>
        /// Used both to find and to create the view, so only a view with exactly this name is
        /// reused.
        /// </summary>
        private const string DqViewName = "dQ Messages";
        private const string ElementColumn = "column";
        private const string ElementHeading = "heading";
        /// <summary>
        /// Column heading text, not an element name; removeExtraColumns compares it without case.
        /// </summary>
        private const string ElementCategories = "Categories";

        #endregion


        /// <summary>
        /// Removes the first direct column whose heading equals Categories in any case and stops
        /// right after, so any later match stays. Columns with no heading child throw a
        /// NullReferenceException that the empty catch swallows, which skips them.
        /// </summary>
        private static void removeExtraColumns(XElement pViewElement)
        {
            IEnumerable<XElement> lColumnElements = pViewElement.Elements(ElementColumn);

            foreach (XElement lColumnElement in lColumnElements)
            {
                try
                {
                    if (lColumnElement.Element(ElementHeading).Value.ToLower().Equals(ElementCategories.ToLower()))
                    {
                        lColumnElement.Remove();
                        // Returning at once also ends the enumeration over the sequence whose
                        // element was just removed.
                        return;
                    }
                }
                catch
                {
                }                
            }
        }

        /// <summary>
        /// Reports whether a direct column child has the given heading, compared in lower case.
        /// Columns without a heading child throw inside the try and are skipped. False is returned
        /// when none match, including when there are no columns.
        /// </summary>
        private static bool IsCustomColumnAdded(XElement pViewElement, string pHeading)
        {
            IEnumerable<XElement> lColumnElements = pViewElement.Elements(ElementColumn);
            foreach (XElement lColumnElement in lColumnElements)
            {
                //This try catch is to handle the Null Pointer exception when heading reference is null.
                try
                {
                    if (lColumnElement.Element(ElementHeading).Value.ToLower().Equals(pHeading.ToLower()))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        private static bool IsNotOutlook2003()
        {
            // Inverted so the branch in CustomizeModusView reads as the non-2003 case.
            return !ClientManager.This.IsOutlook2003();
        }
       

    }

    /// <summary>
    /// Shortcuts over ILogInterface.PostLog. Each passes ClientManager.This as the first argument
    /// and the enum name of the category as a string, and fixes the severity to DebugInfo, Error or
    /// Info according to the method name. The overloads that take an exception forward it as the
    /// last PostLog argument.
    /// </summary>
    static class ILogInterfaceExtension
    {
        public static void PostDebug(this ILogInterface pLogInterface, LogCategoryType pCategory, string pMessage)
    {
        pLogInterface.PostLog(ClientManager.This, pCategory.ToString(), LogSeverityType.DebugInfo, pMessage);
    }

    public static void PostDebug(this ILogInterface pLogInterface, LogCategoryType pCategory, string pMessage, Exception pException)
    {
        pLogInterface.PostLog(ClientManager.This, pCategory.ToString(), LogSeverityType.DebugInfo, pMessage, pException);
    }

    public static void PostError(this ILogInterface pLogInterface, LogCategoryType pCategory, string pMessage)
    {
        pLogInterface.PostLog(ClientManager.This, pCategory.ToString(), LogSeverityType.Error, pMessage);
    }

    public static void PostError(this ILogInterface pLogInterface, LogCategoryType pCategory, string pMessage, Exception pException)
    {
        pLogInterface.PostLog(ClientManager.This, pCategory.ToString(), LogSeverityType.Error, pMessage, pException);
    }

    public static void PostInfo(this ILogInterface pLogInterface, LogCategoryType pCategory, string pMessage)
    {
        pLogInterface.PostLog(ClientManager.This, pCategory.ToString(), LogSeverityType.Info, pMessage);
    }

  
    }
}
