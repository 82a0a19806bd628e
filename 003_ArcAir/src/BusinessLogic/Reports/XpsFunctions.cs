/*
 * Turns a list of Validation records into one in-memory XPS document. For each record it loads a
 * XAML report template and fills its placeholders by reflection on the record's properties. For
 * audit-trail and user-list reports it also appends a grid row of text boxes per entry. It then
 * parses the result into a FixedDocument and appends it to a shared FixedDocumentSequence, which
 * is written into the package at the end. Long entry lists are first split into chunks of about 30
 * estimated lines, and each chunk is rendered as its own document. The split overwrites
 * Validation.ReportList. Helpers log a Serilog warning and rethrow, except in the per-brush
 * resource pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.Common;
using ArcAir.Logging;
using ArcAir.Models.AuditTrail;
using ArcAir.Resources;
using Arc.Common.Exceptions;
using Arc.Common.Interfaces;
using Serilog;

// ReSharper disable CommentTypo

namespace ArcAir.BusinessLogic.Reports
{
    /// <summary>
    /// Keeps no per-call state apart from its logger adapter. Report data travels through method
    /// arguments and through Validation.ReportList, which the chunking step reassigns.
    /// </summary>
    public class XpsFunctions
    {
        #region Variables

        /// <summary>
        /// It's a logger variable.
        /// </summary>
        private readonly ILoggingAdapter _arcAirLogger;

        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object LockVar = new object();

        /// <summary>
        /// The XPS function
        /// </summary>
        private static XpsFunctions _xpsFunc;

        /// <summary>
        /// The Xps exception keys
        /// </summary>
        private static readonly Dictionary<string, string> XpsExceptionKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"XPS_WDP_E_CORRUPT_JXR", "XPS_WDP_E_CORRUPT_JPEGXR_FILE"},
            {"WINCODEC_ERR_BADIMAGE", "XPS_WDP_E_CORRUPT_JPEGXR_FILE"},
            {"E_BADIMAGE",            "XPS_WDP_E_CORRUPT_JPEGXR_FILE"},
            {"0xC",                   "XPS_E_PROHIBITED_ALT_CONTENT_IMAGE"},
            {"FSXRC3010",             "XPS_E_ROOT_TYPE_ELEMENT"},
            {"E_ACCESSDENIED",        "IDS_ERR_ELEVATION_NEEDED"},
            {"HRESULT",               "IDS_ERR_XPS_RENDERING_GENERAL"},
            {"E_ACCESSIBLE",          "IDS_ERR_ELEVATION_NEEDED"},
            {"FSRESULT",              "IDS_ERR_XPS_RENDERING_GENERAL"},
            {"RESPCODE",              "IDS_ERR_XPS_RESPONSE_CODE"},
            {"E_",                    "IDS_ERR_XPS_UNSPECIFIED"}
        };

        /// <summary>
        /// Matches any exception key at the start of a word, longest key first, so one pass replaces each key once
        /// </summary>
        private static readonly Regex XpsExceptionKeyPattern = new Regex(
            @"\b(?:" + string.Join("|", XpsExceptionKeys.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape)) + ")");

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(Log.ForContext<XpsFunctions>, LazyThreadSafetyMode.PublicationOnly);

        #endregion

        /// <summary>
        /// Constructor that creates XpsFunctions class
        /// </summary>
        public XpsFunctions()
        {
            // The adapter is resolved from the runtime type and is used only for the per-brush
            // warnings in UpdateFixedPageNode; every other failure goes to the static Serilog
            // logger.
            _arcAirLogger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        /// <summary>
        /// XPS function instance
        /// </summary>
        public static XpsFunctions Instance
        {
            get
            {
                // The lock makes the lazy creation atomic, so concurrent first callers get one
                // shared instance; every later read also takes the lock.
                lock (LockVar)
                {
                    return _xpsFunc ?? (_xpsFunc = new XpsFunctions());
                }
            }
        }

        /// <summary>
        /// creates Xps document list of validations
        /// </summary>
        /// <param name="validationList">AuditTrail, User or Standard validation list</param>
        public XpsDocument CreateXpsDocument(List<Validation> validationList)
        {
            // The inner handler turns any failure into an ArcAirException at Error level that
            // carries only the message text. The outer handler logs that exception and rethrows it
            // unchanged, so callers receive the ArcAirException.
            try
            {
                try
                {
                    // The package lives on a MemoryStream registered in PackageStore; the returned
                    // XpsDocument is not closed here, so the caller owns it.
                    var xpsDoc = CreateXpsDocumentTrunk();
                    var xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                    // Each validation's pages are added as DocumentReferences to this one sequence
                    // in list order, so the reports appear back to back.
                    var docsList = new FixedDocumentSequence();

                    foreach (var validation in validationList)
                    {
                        // Audit-trail and user-list reports can exceed a page and go through the
                        // chunking path; any other type is rendered once from its template.
                        if (validation.ReportType == Validation.ValidationType.AuditTrail)
                        {
                            CreateAuditTrailXamlDocument<ReportEventLog>(validation, docsList);
                        }
                        else if (validation.ReportType == Validation.ValidationType.UserList)
                        {
                            CreateAuditTrailXamlDocument<ReportUser>(validation, docsList);
                        }
                        else
                        {
                            CreateFinalXamlDocument(validation, docsList);
                        }
                    }

                    // The sequence is serialized only here, so a failure in any validation aborts
                    // the call before anything is written.
                    xpsWriter.Write(docsList.DocumentPaginator);
                    return xpsDoc;
                }
                catch (Exception exception)
                {
                    throw new ArcAirException(exception.Message, ArcAirException.ExceptionLevel.Error);
                }
            }
            catch (Exception ex)
            {
                var message = $"Creating validation document failed ({validationList})";

                // The Lazy logger is built from Serilog's static Log on first use; with
                // PublicationOnly, racing threads may each build one, but all of them use the
                // first value published.
                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }      

        /// <summary>
        /// Creates a final XPS document
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">document list</param>
        private void CreateAuditTrailXamlDocument<T>(Validation e, FixedDocumentSequence s)
        {
            // Working on a copy lets chunks be cut from the front; e.ReportList is reassigned to
            // each chunk before rendering and, when anything was rendered, is left holding the
            // last chunk.
            var reportDataList = new List<object>(e.ReportList);

            // Each pass measures from the front and stops at the first item that pushes the
            // estimate over 30; firstIndex counts the items used, including that one. Example: 40
            // users without process names count one line each, so the 31st gives 31 and firstIndex
            // 31; those 31 become one document and 9 remain, and the next pass measures 9 and
            // exits.
            while (reportDataList.Count != 0)
            {
                var firstIndex = 0;
                var maxLineSpace = 0;

                if (typeof(T) == typeof(ReportEventLog))
                {
                    maxLineSpace = CreateReportEventLogXpsDoc(reportDataList, out firstIndex);
                }
                else if (typeof(T) == typeof(ReportUser))
                {
                    maxLineSpace = CreateReportUserXpsDoc(reportDataList, out firstIndex);
                }

                // Thirty or fewer means the rest fits, so the remainder is rendered after the
                // loop. This is also reached at once when T is neither report type, because
                // maxLineSpace stays 0 and the whole list becomes one document.
                if (maxLineSpace <= 30)
                {
                    break;
                }

                e.ReportList = reportDataList
                    .Take(firstIndex)
                    .ToList();
                // Progress is guaranteed: an estimate over 30 needs at least one measured item, so
                // firstIndex is at least 1 here.
                reportDataList.RemoveRange(0, firstIndex);

                CreateFinalXamlDocument(e, s);
            }

            // An empty list, or one consumed exactly by the chunks, adds nothing more to the
            // sequence.
            if (reportDataList.Count == 0)
            {
                return;
            }

            e.ReportList = reportDataList.ToList();
            CreateFinalXamlDocument(e, s);
            reportDataList.Clear();
        }

        /// <summary>
        /// Create a ReportEventLog XpsDocument
        /// </summary>
        /// <param name="reportEvent">Event list</param>
        /// <param name="firstIndex">Event list first index</param>
        /// <returns></returns>
        private int CreateReportEventLogXpsDoc(List<object> reportEvent, out int firstIndex)
        {
            // Three running totals estimate, per column, the lines the chunk needs so far:
            // Information at 50 characters a line, Comment by separator-delimited pieces and
            // UserName at 8 characters a line.
            var linesCount1 = 0;
            var linesCount2 = 0;
            var maxLineSpace = 0;
            var linesCount3 = 0;
            firstIndex = 0;

            // Items are read through dynamic, so each must expose Information, Comment and
            // UserName at runtime; otherwise binding fails with a runtime exception.
            foreach (dynamic item in reportEvent)
            {
                if (item.Information != null)
                {
                    // Ceiling division: 120 characters gives 120/50 = 2, plus 1 for the remainder
                    // of 20, so 3 lines; exactly 100 characters gives 2.
                    linesCount1 += item.Information.Length / 50 + (item.Information.Length % 50 > 0 ? 1 : 0);
                }

                if (item.Comment != null)
                {
                    // A comment without the separator still counts as one line, because Split
                    // returns the whole string as one element; an empty comment also counts one.
                    linesCount2 += item.Comment.Split(new string[] { Constant.NewLineSeparator }, StringSplitOptions.None).Length;
                }

                if (item.UserName != null)
                {
                    // A user name of 17 characters gives 17/8 = 2, plus 1 for the remainder, so 3
                    // lines.
                    linesCount3 += item.UserName.Length / 8 + (item.UserName.Length % 8 > 0 ? 1 : 0);
                }

                firstIndex++;

                // The estimate is the largest column total, or the item count if that is larger,
                // since each item needs at least one row. Totals are summed per column, so this
                // approximates the tallest column rather than adding up row heights.
                maxLineSpace = Math.Max(
                    Math.Max(linesCount1, linesCount2),
                    Math.Max(linesCount3, firstIndex)
                    );

                if (maxLineSpace > 30)
                {
                    break;
                }
            }

            // An empty list returns 0, which the caller treats as fitting on one page.
            return maxLineSpace;
        }

        /// <summary>
        /// Create a ReportUser XpsDocument
        /// </summary>
        /// <param name="reportUser">User list</param>
        /// <param name="firstIndex">User list first index</param>
        /// <returns></returns>
        private int CreateReportUserXpsDoc(List<object> reportUser, out int firstIndex)
        {
            // User rows are measured only by ProcessNames, at 15 characters a line, with at least
            // one line per user.
            var linesCount = 0;
            firstIndex = 0;

            foreach (dynamic item in reportUser)
            {
                if (item.ProcessNames != null)
                {
                    // (len + 14) / 15 rounds up: 31 characters gives 45/15 = 3, 15 gives 29/15 =
                    // 1, and an empty string gives 0, which Math.Max raises to 1.
                    linesCount += Math.Max(1, (item.ProcessNames.Length + 14) / 15);
                }
                else
                {
                    linesCount += 1;
                }

                firstIndex++;

                if (linesCount > 30)
                {
                    break;
                }
            }

            // No item-count term is needed here, unlike the event-log measure, because every user
            // already adds at least one line.
            return linesCount;
        }

        /// <summary>
        /// Creating base of Xml document with signatures & first page
        /// </summary>
        /// <returns></returns>
        private XpsDocument CreateXpsDocumentTrunk()
        {
            // The local application data folder path serves as the PackageStore key. Every call
            // uses the same key, so each new document displaces the package registered by the
            // previous call.
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var baseUri = new Uri(localAppData, UriKind.Absolute);
            var xpsPackage = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            
            var existingPackage = PackageStore.GetPackage(baseUri);
            if (existingPackage != null)
            {
                // PackageStore.AddPackage refuses a URI that is already registered, so any earlier
                // entry under this key is removed first.
                PackageStore.RemovePackage(baseUri);
            }

            PackageStore.AddPackage(baseUri, xpsPackage);
            // The same path string used as the store key is passed to XpsDocument; SuperFast
            // favours speed over compressed size.
            return new XpsDocument(xpsPackage, CompressionOption.SuperFast, localAppData);
        }

        /// <summary>
        /// Creates a DocumentReference of the report template file and save it to document list
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">document list</param>
        private void CreateFinalXamlDocument(Validation e, IAddChild s)
        {
            // Placeholders are filled in the XML before parsing, so the FixedDocument is built
            // from values that are already substituted.
            var xamlPath = ReportFunctions.Instance.GetReportTemplatePath(e);
            var xmlDocReport = CreateXmlDocumentFinalReport(xamlPath, e);
            // The cast requires the template root to be a FixedDocument; any other root throws
            // InvalidCastException, which CreateXpsDocument wraps.
            var document = (FixedDocument)XamlReader.Load(new XmlNodeReader(xmlDocReport));
            var documentReference = new DocumentReference();
            documentReference.BeginInit();
            // SetDocument supplies the already loaded document, so the reference needs no Source
            // to load from.
            documentReference.SetDocument(document);
            documentReference.EndInit();
            // The sequence is used through IAddChild; each call appends one reference in call
            // order.
            s.AddChild(documentReference);
        }

        /// <summary>
        /// Loads the report template and replaces mark-up codes with databinds
        /// </summary>
        /// <param name="path">XamlPath</param>
        /// <param name="validation">Validation class element</param>
        /// <returns></returns>
        private XmlDocument CreateXmlDocumentFinalReport(string path, Validation validation)
        {
            // A relative template path resolves against the process's current directory.
            var fullPath = Path.GetFullPath(path);
            var document = new XmlDocument();
            document.Load(fullPath);

            var manager = new XmlNamespaceManager(document.NameTable);
            // Template elements are in a default namespace, which XPath cannot match without a
            // prefix, so "default" is bound to it for every query on this document.
            manager.AddNamespace("default", Constant.DynamicPageNamespace);

            var rootNode = document.DocumentElement;
            // FixedPage[1] is the first FixedPage under a PageContent; SelectSingleNode returns
            // the one in the first PageContent in document order.
            var fixedPageNode = rootNode?.SelectSingleNode("/default:FixedDocument/default:PageContent/default:FixedPage[1]", manager);

            if (fixedPageNode != null)
            {
                // When the adapter info is null, empty or starts with NotAvailable, that first
                // page is emptied; RemoveAll on an element strips its attributes as well as its
                // children.
                if (validation.ArcWiAdapterInfo == null || validation.ArcWiAdapterInfo.Length == 0 ||
                    validation.ArcWiAdapterInfo[0] == Constant.NotAvailable)
                {
                    fixedPageNode.RemoveAll();
                }
            }

            // The passes run in this order on the same document: resource brushes, then
            // RenderAtScale links, then dynamic pages. The rows appended by the last pass are
            // never touched by the markup passes.
            UpdateFixedPageNode(validation, rootNode, manager, document);
            FindHtmlPathsAndInsert(validation, rootNode, manager);
            DynamicPageInsertion(validation, document, manager);
            return document;
        }

        /// <summary>
        /// Catches all information boxes which were extracted as Canvas elements
        /// </summary>
        /// <param name="validation">Validation class element</param>
        /// <param name="fixedPageNode">Node holding the FixedPage.Resources</param>
        /// <param name="manager">XmlNamespaceManager of the initial document</param>
        /// <param name="document">XmlDocument as we are working here with the attributes</param>
        private void UpdateFixedPageNode(Validation validation, XmlNode fixedPageNode, XmlNamespaceManager manager, XmlDocument document)
        {
            try
            {
                // The argument is the document root despite the parameter name; ".//" finds
                // DrawingBrush elements in every FixedPage.Resources below it.
                var nodeList = fixedPageNode?.SelectNodes(".//default:FixedPage.Resources/default:DrawingBrush", manager);

                if (nodeList != null)
                {
                    foreach (XmlNode node in nodeList)
                    {
                        try
                        {
                            if (node.Attributes == null)
                            {
                                continue;
                            }

                            // A brush with no Value keeps its markup in child nodes. A Value
                            // holding a markup start or either logo name goes through
                            // ReplaceXamlMarkups. Otherwise, a markup in ViewPort is resolved as a
                            // Wrap/NoWrap flag. Brushes matching none of these are left unchanged.
                            if (node.Attributes[Constant.ValueAttribute] == null)
                            {
                                InsertHtmlStringIntoRenderData(validation, node, document);
                            }
                            else if (node.Attributes[Constant.ValueAttribute].Value.Contains(Constant.MarkupExtensionStart))
                            {
                                ReplaceXamlMarkups(validation, node);
                            }
                            else if (node.Attributes[Constant.ValueAttribute].Value.Contains(Constant.Logo4WifrBase64Name) ||
                                node.Attributes[Constant.ValueAttribute].Value.Contains(Constant.Logo4WifrHrBase64Name))
                            {
                                ReplaceXamlMarkups(validation, node);
                            }
                            else if (node.Attributes[Constant.ViewPortAttribute] != null && node.Attributes[Constant.ViewPortAttribute].Value.Contains(Constant.MarkupExtensionStart))
                            {
                                ReplaceMarkUpExtension(validation, node, MarkUpValueFinder(node));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing brush is logged and skipped so the others are still
                            // filled. ReplaceXamlMarkups has already logged its own warning before
                            // rethrowing, so its failures are logged twice.
                            _arcAirLogger.Warning("WarnLoopFixedPageNodes", ex.Message, ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-brush handler reach this point, such as the XPath
                // selection; they propagate and abort the document.
                var message = $"Updating fixed page node failed while iterating will all xps result. ({validation}, {fixedPageNode}, {manager}, {document}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        /// <summary>
        /// Find all xml markup extensions and deciphers them
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">XmlPath</param>
        private void ReplaceXamlMarkups(Validation e, XmlNode s)
        {
            try
            {
                // The markup expression is cut out of Value with MarkupFullSchema; the binders
                // below overwrite the whole attribute, so text around the markup is lost.
                var valueXml = FindFirstValue(s);

                // The order of the tests matters: a markup containing MarkupSpaceId takes the
                // two-level lookup even if it also contains MarkupTableExtensionStart; the
                // indexed-array form is chosen only without the separator.
                if (valueXml.Contains(Constant.MarkupSpaceId))
                {
                    InsertMarkUpSpaceTableDataBindingString(e, s, valueXml);
                }
                else if (valueXml.Contains(Constant.MarkupTableExtensionStart))
                {
                    InsertMarkUpSpaceDataBindingString(e, s, valueXml);
                }
                else
                {
                    InsertMarkUpDataBindingString(e, s, valueXml);
                }

                // Multi-line markups get HTML marks around the bound value. This must follow the
                // binding, because InsertDataBindingString wraps whatever Value now holds. It is
                // skipped when the binding produced an empty string.
                if (valueXml.Contains(Constant.MarkupExtensionMultiline))
                {
                    if (s.Attributes?[Constant.ValueAttribute].Value != string.Empty)
                    {
                        InsertDataBindingString(valueXml, s);
                    }
                }
            }
            catch (Exception e1)
            {
                var message = $"Replacing xaml markup failed for element ({e}, {s}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(e1, message);
                }
                throw;
            }
        }

        /// <summary>
        /// Replaces mark-up codes with databinds
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">Element we are setting</param>
        /// <param name="propertyName">(Markup schema)path to the databind</param>
        private void ReplaceMarkUpExtension(Validation e, XmlNode s, string propertyName)
        {
            if (s.Attributes == null)
            {
                return;
            }

            // The markup is used as a property name on the validation's runtime type; a missing
            // property or a null value counts as false.
            var propertyInfoValue = FindProperty(e, propertyName)?.GetValue(e);
            // Convert.ToBoolean accepts bools, numbers and "True"/"False" strings; other values
            // throw, and the per-brush handler logs the exception.
            var propValue = propertyInfoValue != null && Convert.ToBoolean(propertyInfoValue);
            s.Attributes[Constant.ViewPortAttribute].Value = propValue ? Constant.Wrap : Constant.NoWrap;
        }

        /// <summary>
        /// Inserts textboxes with binding information in report xml file.
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">Element we are setting</param>
        /// <param name="path">(Markup schema)path to the databind</param>
        private void InsertMarkUpDataBindingString(Validation e, XmlNode s, string path)
        {
            try
            {
                if (s.Attributes == null)
                {
                    return;
                }
                // A missing property or a null value yields an empty string; otherwise the value's
                // ToString becomes the entire Value attribute.
                var obj = FindProperty(e, path)?.GetValue(e);
                var valuePlace = obj == null ? string.Empty : obj.ToString();

                s.Attributes[Constant.ValueAttribute].Value = valuePlace;
            }
            catch (Exception ex)
            {
                var message = $"Inserting markup data binding failed for element ({e}, {s}, {path}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        /// <summary>
        /// Inserting markup to show data differently in excel and xps rendering
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">Element we are setting</param>
        /// <param name="path">(Markup schema)path to the databind</param>
        private void InsertMarkUpSpaceDataBindingString(Validation e, XmlNode s, string path)
        {
            try
            {
                if (s.Attributes == null)
                {
                    return;
                }

                // MarkupSpaceIndex extracts the array index and MarkupSpaceNameProperty the
                // property name. Without an index the match is empty, so int.Parse throws
                // FormatException, which is logged and rethrown.
                var index = int.Parse(Regex.Match(path, Constant.MarkupSpaceIndex).Value);
                var nameProperty = Regex.Match(path, Constant.MarkupSpaceNameProperty).Value;
                var tmp = FindProperty(e, nameProperty);
                // The property must be a string array: another type throws InvalidCastException,
                // and an index past its end throws IndexOutOfRangeException. A missing property
                // makes the assigned value null.
                s.Attributes[Constant.ValueAttribute].Value = ((string[])tmp?.GetValue(e))?[index];
            }
            catch (Exception ex)
            {
                var message = $"Inserting markup space data binding failed for element ({e}, {s}, {path}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        /// <summary>
        /// This method is important for excel conversion because a single textbox can be a table cell in excel
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">Element we are setting</param>
        /// <param name="path">(Markup schema)path to the databind</param>
        private void InsertMarkUpSpaceTableDataBindingString(Validation e, XmlNode s, string path)
        {
            try
            {
                if (s.Attributes == null)
                {
                    return;
                }

                // The markup splits at its first MarkupSpaceId. The part before it names a
                // property of the validation; the part after it names a property of that
                // property's value, and both are read by reflection.
                var valuePlace1 = FindMarkSpacePosition(path);
                var valueList = AdaptPropertyList(e, path);
                var value = valueList?.GetType().GetProperty(valuePlace1)?.GetValue(valueList, null);
                // A missing property or a null value at either level gives an empty string rather
                // than an error.
                s.Attributes[Constant.ValueAttribute].Value = value == null
                    ? string.Empty
                    : value.ToString();
            }
            catch (Exception ex)
            {
                var message = $"Inserting markup space table data binding failed for element ({e}, {s}, {path}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        /// <summary>
        /// Inserts all bound data of reports which are dynamic pages (event logs, user lists)
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">XmlDocument report xml</param>
        /// <param name="manager">XmlManager for report xml</param>
        private void DynamicPageInsertion(Validation e, XmlDocument s, XmlNamespaceManager manager)
        {
            try
            {
                XmlNode resourceNode = null;
                // Every PageContent's FixedPage is checked; if several are named DynamicPageName
                // or DynamicPageTwoName, the last one wins.
                var fixedPageNodeList = s.SelectNodes("//default:PageContent/default:FixedPage", manager);

                if (fixedPageNodeList == null)
                {
                    return;
                }

                foreach (XmlNode xmlProp in fixedPageNodeList)
                {
                    if (xmlProp.Attributes?.GetNamedItem("Name") == null)
                    {
                        continue;
                    }

                    var xmlNodeName = xmlProp.Attributes?.GetNamedItem("Name").Value;

                    if (xmlNodeName != Constant.DynamicPageName && xmlNodeName != Constant.DynamicPageTwoName)
                    {
                        continue;
                    }

                    resourceNode = xmlProp;
                }

                // Templates without a named dynamic page leave here unchanged, which is how static
                // reports pass through this step.
                if (resourceNode == null)
                {
                    return;
                }

                // Removing every attribute of the page also drops its Name, so this page is not
                // matched again.
                resourceNode.Attributes?.RemoveAll();
                s.CreateAttribute(Constant.DataVirtualizationAttribute).Value = Constant.False;

                // Data rows start at grid row 2, and each record takes the next row.
                const int reportElementsCount = 2;

                // Only the user-list and audit-trail types have row builders. Any other type whose
                // template holds a named dynamic page throws, which is logged and rethrown and so
                // aborts the document.
                switch (e.ReportType)
                {
                    case Validation.ValidationType.UserList:
                        var lineCountUserList = e.ReportList.Count;
                        AddChildNodes(e, s, resourceNode, reportElementsCount);
                        // One empty FixedPage per record is appended to the page's
                        // DynamicPagesNodeName child, so a chunk of 31 records adds 31.
                        AddDynamicPages(resourceNode, s, lineCountUserList);
                        break;
                    case Validation.ValidationType.AuditTrail:
                        var lineCountAuditTrail = e.ReportList.Count;
                        AddChildNodesOfAuditTrailReport(e, s, resourceNode, reportElementsCount);
                        AddDynamicPages(resourceNode, s, lineCountAuditTrail);
                        break;
                    default:
                        throw new Exception(Constant.MessageMissingXmlType);
                }
            }
            catch (Exception ex)
            {
                var message = $"Inserting dynamic pages failed for element ({e}, {s}, {manager}";

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        /// <summary>
        /// Adds dynamic pages
        /// </summary>
        /// <param name="xmlDocNode">Node holding the dynamic pages</param>
        /// <param name="xmlDoc">Xml document</param>
        /// <param name="pagesCount">Number of elements to add</param>
        private void AddDynamicPages(XmlNode xmlDocNode, XmlDocument xmlDoc, int pagesCount)
        {
            XmlNode dynamicPagesNode = null;

            // Matching uses the qualified Name, so a prefixed child in the template would not
            // match; if several children match, the last one is used.
            foreach (XmlNode childNode in xmlDocNode.ChildNodes)
            {
                if (childNode.Name == Constant.DynamicPagesNodeName)
                {
                    dynamicPagesNode = childNode;
                }
            }

            // Without a matching child the loop still creates the elements, but none is attached,
            // so the document is unchanged.
            for (var page = 0; page < pagesCount; page++)
            {
                var xmlElement = CreateFixedPageNode(xmlDoc);
                dynamicPagesNode?.AppendChild(xmlElement);
            }
        }

        /// <summary>
        /// Creates a new element
        /// </summary>
        /// <param name="e">document</param>
        /// <returns>new fixed page</returns>
        private XmlElement CreateFixedPageNode(XmlDocument e)
        {
            // The element is created in the page namespace so that XamlReader maps it to FixedPage
            // like the template's own elements.
            return e.CreateElement("FixedPage", Constant.DynamicPageNamespace);
        }

        /// <summary>
        /// Adding child nodes to User reports page
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">xml document</param>
        /// <param name="as">principle node</param>
        /// <param name="row">line count</param>
        private void AddChildNodes(Validation e, XmlDocument s, XmlNode @as, int row)
        {
            // Cast throws InvalidCastException if the list holds anything but ReportUser, so the
            // list must match the report type.
            foreach (ReportUser reportElement in e.ReportList.Cast<ReportUser>())
            {
                // Each user yields seven text boxes in one row, columns one to seven. Four-element
                // arrays give each box TextWrapValue and never enable the multi-line span parsing.
                var dataArray1Union = new string[] { Constant.XmlShashNode, row.ToString(), reportElement.Name, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray1Union));

                var dataArray2Lastname = new string[] { Constant.SecondColumn, row.ToString(), reportElement.LastName, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray2Lastname));

                var dataArray3Firstname = new string[] { Constant.ThirdColumn, row.ToString(), reportElement.FirstName, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray3Firstname));

                var dataArray4Organization = new string[] { Constant.FourthColumn, row.ToString(), reportElement.Organization, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray4Organization));

                // Null process names become empty; other null fields reach CreateTextBox, which
                // then leaves the box without a Value.
                var dataArray5ProcessesNames = new string[] { Constant.FifthColumn, row.ToString(), reportElement.ProcessNames ?? string.Empty, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray5ProcessesNames));

                var dataArray6RoleName = new string[] { Constant.SixthColumn, row.ToString(), reportElement.RoleName, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray6RoleName));

                // Inactive users get an empty cell instead of a label.
                var dataArray7IsActive = new string[] { Constant.SeventhColumn, row.ToString(), reportElement.IsActive ? Constant.Active : string.Empty, Constant.TextWrapValue };
                @as.AppendChild(CreateTextBox(s, dataArray7IsActive));
                row += 1;
            }
        }

        /// <summary>
        /// Adding child nodes to Audit Trail reports page
        /// </summary>
        /// <param name="e">Validation class element</param>
        /// <param name="s">xml document</param>
        /// <param name="as">principle node</param>
        /// <param name="row">line count</param>
        private void AddChildNodesOfAuditTrailReport(Validation e, XmlDocument s, XmlNode @as, int row)
        {
            // The same cast precondition applies: the list may hold only ReportEventLog entries.
            foreach (ReportEventLog reportElement in e.ReportList.Cast<ReportEventLog>())
            {
                var timestamp = reportElement.Timestamp.ToUiCultureString();
                // Three-element arrays leave the wrap value to CreateTextBox's default,
                // Constant.MultiLine.
                var dataArray1Timestamp = new string[] { Constant.XmlShashNode, row.ToString(), timestamp };
                @as.AppendChild(CreateTextBox(s, dataArray1Timestamp));

                // Event names and sources are looked up as resource keys so that stored
                // identifiers print localized, and an unknown key falls back to the raw text.
                // ResourceManager.GetString rejects a null key, so EventName and Source must be
                // set.
                var eventName = Strings.ResourceManager.GetString(reportElement.EventName) ?? reportElement.EventName;
                var dataArray2EventName = new string[] { Constant.SecondColumn, row.ToString(), eventName };
                @as.AppendChild(CreateTextBox(s, dataArray2EventName));

                var dataArray3UserName = new string[] { Constant.ThirdColumn, row.ToString(), reportElement.UserName ?? string.Empty };
                @as.AppendChild(CreateTextBox(s, dataArray3UserName));

                var dataArray4MeasuringPoint = new string[] { Constant.FourthColumn, row.ToString(), reportElement.MeasuringPoint };
                @as.AppendChild(CreateTextBox(s, dataArray4MeasuringPoint));

                // Only the Information cell passes MultiLineOn as a fifth element, so it is the
                // only cell parsed as inline XAML and the only one with error keys rewritten.
                var dataArray5Information = new string[] { Constant.FifthColumn, row.ToString(), reportElement.Information, Constant.MultiLine, Constant.MultiLineOn };
                @as.AppendChild(CreateTextBox(s, dataArray5Information));

                var source = Strings.ResourceManager.GetString(reportElement.Source) ?? reportElement.Source;
                var dataArray6Source = new string[] { Constant.SixthColumn, row.ToString(), source };
                @as.AppendChild(CreateTextBox(s, dataArray6Source));

                // LengthSeparator is swapped for LineSeparator; a null comment stays null and
                // yields a box without a Value.
                var dataArray7Comment = new string[] { Constant.SeventhColumn, row.ToString(), reportElement.Comment?.Replace(Constant.LengthSeparator, Constant.LineSeparator) };
                @as.AppendChild(CreateTextBox(s, dataArray7Comment));

                var dataArray8Valid = new string[] { Constant.EighthColumn, row.ToString(), reportElement.IsValid ? Constant.Valid : Constant.Invalid };
                @as.AppendChild(CreateTextBox(s, dataArray8Valid));

                row += 1;
            }
        }

        /// <summary>
        /// This method creates a textbox for the paginator
        /// </summary>
        /// <param name="s">xml document</param>
        /// <param name="strings">stringsArray</param>
        /// <returns></returns>
        private XmlElement CreateTextBox(XmlDocument s, string[] strings)
        {
            // Array layout: [0] column, [1] row, [2] data, optional [3] wrap value and optional
            // [4] multi-line switch, compared case-insensitively.
            var column = strings[0];
            var row = strings[1];
            var data = strings[2];

            var wrap = strings.Length > 3
                ? strings[3]
                : Constant.MultiLine;

            var multiLine = strings.Length > 4
                && (string.Equals(strings[4], Constant.MultiLineOn, StringComparison.OrdinalIgnoreCase));

            var textBox1 = s.CreateElement("TextBox", Constant.DynamicPageNamespace);
            textBox1.RemoveAttribute(Constant.AttributeText);
            textBox1.SetAttribute(Constant.AttributeGridColumn, column);
            textBox1.SetAttribute(Constant.AttributeGridRow, row);
            textBox1.SetAttribute(Constant.AttributeMargin, Constant.MarginNumber5);
            textBox1.SetAttribute(Constant.AttributeBorderBrush, Constant.BorderBrushNumber);
            textBox1.SetAttribute(Constant.AttributeBorderThickness, Constant.BorderThicknessNumber);
            textBox1.SetAttribute(Constant.AttributeWrap, wrap);

            // Null or empty data leaves the box with neither a Value nor content.
            if (!string.IsNullOrEmpty(data))
            {
                if (multiLine)
                {
                    var oldData = data;
                    // The key regex tries keys longest first, so "E_ACCESSDENIED" is replaced
                    // whole instead of matching "E_". A match must start at a word boundary but
                    // may end mid-word, so "E_FOO" becomes "IDS_ERR_XPS_UNSPECIFIEDFOO". The regex
                    // is case-sensitive, so the case-insensitive dictionary always receives an
                    // exact key. Replace makes one pass, so inserted text is not scanned again.
                    data = XpsExceptionKeyPattern.Replace(data, m => XpsExceptionKeys[m.Value]);

                    // Wrapping the data in a Span in the WPF presentation namespace lets it carry
                    // inline elements; XamlReader.Parse both checks and normalizes that markup.
                    var textboxWithSpans = "<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + data + "</Span>";

                    try
                    {
                        var textblock = (Span)XamlReader.Parse(textboxWithSpans);

                        string dataWithSpans;
                        using (var stringWriter = new StringWriter())
                        {
                            using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true}))
                            {
                                XamlWriter.Save(textblock, xmlWriter);

                                // XmlWriter buffers its output, so it is flushed before the
                                // StringWriter is read; otherwise the text could be incomplete.
                                xmlWriter.Flush();
                                dataWithSpans = stringWriter.ToString();
                            }
                        }

                        var spanDoc = new XmlDocument();
                        spanDoc.LoadXml(dataWithSpans);
                        // ImportNode copies the span into the target document; appending a node
                        // owned by spanDoc directly would throw.
                        var node = s.ImportNode(spanDoc.DocumentElement, true);

                        textBox1.AppendChild(node);
                    }
                    catch
                    {
                        // Any parse or serialization failure, such as an unescaped "<" or an
                        // unknown element, falls back to the original text as a plain Value, which
                        // also discards the error-key rewrites.
                        textBox1.SetAttribute(Constant.ValueAttribute, oldData);
                    }
                }
                else
                {
                    textBox1.SetAttribute(Constant.ValueAttribute, data);
                }
            }

            return textBox1;
        }

        /// <summary>
        /// Initial extraction of the markup value before deciphering
        /// </summary>
        /// <param name="s">Element we are setting</param>
        /// <returns>Extracted markup value</returns>
        private string FindFirstValue(XmlNode s)
        {
            if (s.Attributes == null)
            {
                return string.Empty;
            }

            // Returns the first MarkupFullSchema match, or an empty string when nothing matches;
            // the Value attribute must exist.
            return Regex.Match(s.Attributes[Constant.ValueAttribute].Value, Constant.MarkupFullSchema).Value;
        }

        /// <summary>
        /// Initial extraction of the markup value before deciphering. In the other method the value attribute is
        ///  concerned whereas in the other the NameAttribute
        /// </summary>
        /// <param name="s">Element we are setting</param>
        /// <returns>Extracted markup value</returns>
        private string MarkUpValueFinder(XmlNode s)
        {
            if (s.Attributes == null)
            {
                return string.Empty;
            }

            // Same extraction on ViewPort; the only caller has already checked that ViewPort
            // exists.
            return Regex.Match(s.Attributes[Constant.ViewPortAttribute].Value, Constant.MarkupFullSchema).Value;
        }

        /// <summary>
        /// Inserts the HTML string to the xml document
        /// </summary>
        /// <param name="valueXml">Current value xml</param>
        /// <param name="s">Element we are setting</param>
        private void InsertDataBindingString(string valueXml, XmlNode s)
        {
            if (s.Attributes == null)
            {
                return;
            }

            // Checks where the last XmlShashNode sits. If it starts four characters before the end
            // (for example index 16 in a 20-character markup), only the FirstMarkInValueHtml match
            // is prepended. Otherwise FirstMarkValueHtml is prepended and LastMarkInValueHtml
            // appended. A pattern with no match contributes an empty string.
            if (valueXml.LastIndexOf(Constant.XmlShashNode, StringComparison.Ordinal) + 1 == valueXml.Length - 3)
            {
                s.Attributes[Constant.ValueAttribute].Value = Regex.Match(valueXml, Constant.FirstMarkInValueHtml).Value + s.Attributes[Constant.ValueAttribute].Value;
            }
            else
            {
                s.Attributes[Constant.ValueAttribute].Value = Regex.Match(valueXml, Constant.FirstMarkValueHtml).Value + s.Attributes[Constant.ValueAttribute].Value;
                s.Attributes[Constant.ValueAttribute].Value = s.Attributes[Constant.ValueAttribute].Value + Regex.Match(valueXml, Constant.LastMarkInValueHtml).Value;
            }
        }

        /// <summary>
        /// Finds the property defined by severals parameters
        /// </summary>
        /// <param name="e">Report validation element</param>
        /// <param name="s">value to replace</param>
        /// <returns></returns>
        private PropertyInfo FindProperty(Validation e, string s)
        {
            // Looks up a public instance property by exact name on the runtime type, so subclass
            // properties are found too; it returns null when the property is absent.
            return e.GetType().GetProperty(s);
        }

        /// <summary>
        /// Inserts a HTML string to the xml doc
        /// </summary>
        /// <param name="validation">Validation element</param>
        /// <param name="nodeFixedPage">Node to the xml doc</param>
        /// <param name="document">xml doc</param>
        private void InsertHtmlStringIntoRenderData(Validation validation, XmlNode nodeFixedPage, XmlDocument document)
        {
            // Expects the brush's first child to have a first child with at least two children
            // that carry attributes. A missing level throws NullReferenceException before anything
            // changes, and the per-brush handler logs it.
            var attributes = nodeFixedPage.ChildNodes[0].ChildNodes[0].ChildNodes[0].Attributes;
            if (attributes != null)
            {
                var valueXml1 = attributes[0].Value;
                var valueXml2 = nodeFixedPage.ChildNodes[0].ChildNodes[0].ChildNodes[1].Attributes?[0].Value;

                // Both markups are resolved through the two-level lookup and joined with
                // LineSeparator; a null result joins as empty text.
                var marker = FindHtmlString(valueXml1, validation) + Constant.LineSeparator + FindHtmlString(valueXml2, validation);
                attributes[0].Value = marker;
                // The joined text is also copied onto the brush as a new Value attribute, because
                // the child subtree that held it is removed next.
                var valueAttr = document.CreateAttribute(Constant.ValueAttribute);
                valueAttr.Value = marker;
                nodeFixedPage.Attributes?.Append(valueAttr);

            }

            // The first child is removed even when the attributes were null, so the template
            // structure is discarded in either case.
            nodeFixedPage.RemoveChild(nodeFixedPage.ChildNodes[0]);
        }

        /// <summary>
        /// Find all the drawing elements in the xml doc
        /// </summary>
        /// <param name="e">Validation element</param>
        /// <param name="s">xml node</param>
        /// <param name="manager">xml namespace manager</param>
        private void FindHtmlPathsAndInsert(Validation e, XmlNode s, XmlNamespaceManager manager)
        {
            // The "//" XPath searches the whole document whatever node s is, so every DrawingBrush
            // is checked, not only those in resources.
            var nodeList = s.SelectNodes("//default:DrawingBrush", manager);
            if (nodeList == null)
            {
                return;
            }

            foreach (XmlNode node in nodeList)
            {
                if (node.Attributes?[Constant.RenderAtScale] != null && node.Attributes[Constant.RenderAtScale].Value.Contains(Constant.MarkupExtensionStart))
                {
                    var valueXml = Regex.Match(node.Attributes[Constant.RenderAtScale].Value, Constant.MarkupFullSchema).Value;
                    // Only markups containing MarkupSpaceId are resolved, and a failed lookup
                    // writes an empty string; other markups keep their text.
                    if (valueXml.Contains(Constant.MarkupSpaceId))
                    {
                        node.Attributes[Constant.RenderAtScale].Value = LinkSearch(e, valueXml) ?? string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the html string
        /// </summary>
        /// <param name="valueUnion">Valu union string</param>
        /// <param name="validation">Validation element</param>
        /// <returns></returns>
        private string FindHtmlString(string valueUnion, Validation validation)
        {
            // Delegates to LinkSearch, so the same two-level lookup and its preconditions apply.
            return LinkSearch(validation, valueUnion);
        }

        /// <summary>
        /// Find the link in the value string
        /// </summary>
        /// <param name="e">Validation element</param>
        /// <param name="s">Value string</param>
        /// <returns></returns>
        private string LinkSearch(Validation e, string s)
        {
            //Searching for the position of the link in the value string
            var valueSplit = FindMarkSpacePosition(s);
            //Finds the value of the link in the value string
            var property = AdaptPropertyList(e, s);
            // The final value is cast to string, so the second-level property must be a string or
            // null; other types throw InvalidCastException.
            return (string)property?.GetType().GetProperty(valueSplit)?.GetValue(property, null);
        }

        /// <summary>
        /// Adapting property list to specific property selection
        /// </summary>
        /// <param name="e">Validation element</param>
        /// <param name="s">Value string</param>
        /// <returns></returns>
        private object AdaptPropertyList(Validation e, string s)
        {
            // Throws ArgumentOutOfRangeException when the separator is absent, because
            // MarkUpFinder then takes a substring of length -1.
            var valueSplit = MarkUpFinder(s);
            var property = e.GetType().GetProperty(valueSplit);
            return property?.GetValue(e, null);
        }

        /// <summary>
        /// Find the position of the seperator in markup (mark in string)
        /// </summary>
        /// <param name="s">Value string</param>
        /// <returns>String</returns>
        private string FindMarkSpacePosition(string s)
        {
            // Takes everything after the first separator and assumes it is one character long: in
            // a 10-character string with the separator at index 4, this returns the 5 characters
            // from index 5. Without a separator both IndexOf calls return -1, so the whole string
            // comes back.
            var position = s.IndexOf(Constant.MarkupSpaceId, StringComparison.Ordinal) + 1;
            var length = s.Length - s.IndexOf(Constant.MarkupSpaceId, StringComparison.Ordinal) - 1;
            return s.Substring(position, length);
        }

        /// <summary>
        /// Find place in markup string
        /// </summary>
        /// <param name="s">Value string</param>
        /// <returns>String</returns>
        private string MarkUpFinder(string s)
        {
            // Returns the text before the first separator, or an empty string when the markup
            // starts with it.
            return s.Substring(0, s.IndexOf(Constant.MarkupSpaceId, StringComparison.Ordinal));
        }
    }
}
