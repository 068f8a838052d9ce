/*
 * Wraps DocuWare Platform client calls: opening a connection from web.config settings, querying a
 * dialog by document id, downloading a document's file, escaping search text, listing workflows
 * and tasks, and copying workflow history into a file cabinet. Connect supplies the
 * ServiceConnection whose Organization feeds GetWorkflows and GetWorkflowHistory, and GetTasks
 * takes a Workflow from GetWorkflows. The class holds no fields, so each caller keeps its own
 * connection. Asynchronous client calls are waited on with Result, so those methods block until
 * the server answers.
 */
using DocuWare.Platform.ServerClient;
using DocuWare.Platform.ServerClient.Extensions;
using DocuWare.Services.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using System.IO;
using System.Web.Configuration;
using ListeTacheWF;
using System.Runtime.Remoting.Messaging;
using DocuWare.Web.Schema.Dialogs;
using DocuWare.Web.ResourceAccess;
using FileDownloadBase = DocuWare.Platform.ServerClient.FileDownloadBase;
using Archive = DocuWare.Platform.ServerClient.FileCabinet;



namespace DemoFacture
{
    public static class Docuware
    {
        /// <summary>
        /// Builds a connection from the PlateformDW URL and Login settings, with the Mdp setting
        /// stored Base64-encoded and decoded to UTF-8 before use. A missing or malformed setting
        /// throws from Uri, Convert or Create, and the catch rethrows it unchanged.
        /// </summary>
        public static ServiceConnection Connect()
        {
            try
            {
               
                   
                    return ServiceConnection.Create(new Uri(WebConfigurationManager.AppSettings["PlateformDW"]),
                    WebConfigurationManager.AppSettings["Login"],
                    Encoding.UTF8.GetString(Convert.FromBase64String(WebConfigurationManager.AppSettings["Mdp"]))
                    );
                
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Only the first organization is used, so any others the connection exposes are ignored.
        /// </summary>
        public static Organization GetOrganization(ServiceConnection conn)
        {
            return conn.Organizations[0];
        }
        /// <summary>
        /// Finds documents whose DWDOCID equals DocID; the And wraps a single condition, so more
        /// conditions added to the list narrow the match.
        /// </summary>
        public static DocumentsQueryResult RunQuery(Dialog dialog, String DocID)
        {

           
            var criteria = new DialogExpression
            {
                Operation = DialogExpressionOperation.And,

                Condition = new List<DialogExpressionCondition>
                {
                    DialogExpressionCondition.Create("DWDOCID", DocID)
                }
            };


            return dialog.Query.PostToDialogExpressionRelationForDocumentsQueryResult(criteria);
        }
        public static FileDownloadResult DownloadDocumentContent(
   this Document document)
        {
            // A document without the download link is reloaded through its self relation so the
            // post below has a link to follow.
            if (document.FileDownloadRelationLink == null)
            {
                document = document.GetDocumentFromSelfRelation();
            }

            var result = document.PostToFileDownloadRelationForStreamAsync(
                new FileDownload
                {
                    TargetFileType = FileDownloadType.Auto,
                    KeepAnnotations = false
                }).Result;

            var contentHeaders = result.ContentHeaders;
            // The name comes from the Content-Disposition filename parameter, falling back to
            // filename* when that is null; the response stream is passed on unread.
            return new FileDownloadResult
            {
                Stream = result.Content,
                ContentLength = contentHeaders.ContentLength,
                ContentType = contentHeaders.ContentType.MediaType,
                FileName = contentHeaders.ContentDisposition.FileName
                    ?? contentHeaders.ContentDisposition.FileNameStar
            };
        }


        /// <summary>
        /// Puts a backslash before each opening bracket, closing bracket and double quote not
        /// already preceded by one, one symbol per pass. Example: say (x) "y" becomes say \(x\)
        /// \"y\", while an already escaped \( is left alone.
        /// </summary>
        public static String EscapeSpecialSymbols(String searchCriteria)
        {
            string openedBracket = @"(?<!\\)[(]";
            string closedBracket = @"(?<!\\)[)]";
            string quote = @"(?<!\\)[\""]";
            Regex regex = new Regex(openedBracket);
            searchCriteria = regex.Replace(searchCriteria, @"\(");
            regex = new Regex(closedBracket);
            searchCriteria = regex.Replace(searchCriteria, @"\)");
            regex = new Regex(quote);
            searchCriteria = regex.Replace(searchCriteria, "\\\"");
            return searchCriteria;
        }

        public static WorkflowTasks GetTasks(Workflow workflow)
        {
               
            return workflow.GetWorkflowTasksFromTasksRelation();
        }

        public static Workflows GetWorkflows(Organization org)
        {
            return org.GetWorkflowsFromWorkflowsRelation();
        }
        /// <summary>
        /// For each run of workflow nameWF on document docId, posts one record per General Task
        /// step and one summary record to the cabinet named by ArmoireHitory; First throws
        /// InvalidOperationException when no cabinet has that id. Records are written as a side
        /// effect and the method always returns null.
        /// </summary>
        public static String GetWorkflowHistory(int docId, string nameWF, ServiceConnection conn, Organization org)
        {
            var doc = conn.GetFromDocumentForDocumentAsync(docId,WebConfigurationManager.AppSettings["Armoire"]).Result;
            // One Document is reused for every record; its Fields list is replaced before each
            // post so earlier values don't carry over.
            Document historyDoc = new Document();
            var fileCabinet = org.GetFileCabinetsFromFilecabinetsRelation().FileCabinet.First(f => f.Id.Equals(WebConfigurationManager.AppSettings["ArmoireHitory"]));

            var history = doc.GetWorkflowDocumentHistoryFromWorkflowHistoryRelation();
            // Runs with other names are skipped; several runs with the same name each produce
            // their own records.
            for (int i = 0; i<history.InstanceHistory.Count; i++)
            {
                var name = history.InstanceHistory[i].Name;
                var totalSpan = TimeSpan.Zero;
                if (name.Equals(nameWF))
                {
                    var steps = history.InstanceHistory[i].GetInstanceHistoryFromSelfRelation().HistorySteps;
                    // Spans are measured from the previous step, starting at the first step, whose
                    // own span is zero. Example: steps at 09:00, 10:00 (General Task) and 12:30
                    // post a 01:00:00 record, then a total of 03:30:00 ending 12:30.
                    var start = steps[0].StepDate;
                    var finish = start;
                    foreach (var step in steps)
                    {
                       
                       
                        
                        if (step.ActivityType == "General Task")
                        {
                            DateTime current = step.StepDate;
                            TimeSpan span = current - start;
                            // The cast requires Info.Item to be a DecisionHistoryStep; any other
                            // type throws InvalidCastException.
                            var user = ((DecisionHistoryStep)step.Info.Item).UserName;
                           historyDoc.Fields = new List<DocumentIndexField>();
                            historyDoc.Fields.Add(DocumentIndexField.Create("IDDOC", docId));
                            historyDoc.Fields.Add(DocumentIndexField.Create("NOM_DE_LA_TACHE", step.ActivityName));
                            historyDoc.Fields.Add(DocumentIndexField.Create("VALIDEUR", user));
                            historyDoc.Fields.Add(DocumentIndexField.Create("DATE_DE_DEBUT", start));
                            historyDoc.Fields.Add(DocumentIndexField.Create("DATE_DE_FIN", current));
                            historyDoc.Fields.Add(DocumentIndexField.Create("DUREE", span.ToString()));
                            historyDoc.Fields.Add(DocumentIndexField.Create("WF_INSTANCEHISTORY_ID", history.InstanceHistory[i].Id));
                            fileCabinet.PostToDocumentsRelationForDocument(historyDoc);
                            start = current;
                            totalSpan = totalSpan.Add(span);
                        }

                        else
                        {
                            // Other step types post nothing but still advance start and add their
                            // span, so the total covers the whole run.
                            DateTime current = step.StepDate;
                            TimeSpan span = current - start;
                            start = current;
                            totalSpan = totalSpan.Add(span);

                        }
                        finish = step.StepDate;
                    }
                    // DUREE is the sum of all spans, which equals the last step's date minus the
                    // first step's date.
                    historyDoc.Fields = new List<DocumentIndexField>();
                    historyDoc.Fields.Add(DocumentIndexField.Create("IDDOC", docId));
                    historyDoc.Fields.Add(DocumentIndexField.Create("WFNAME", nameWF));
                    historyDoc.Fields.Add(DocumentIndexField.Create("DATE_DE_FIN", finish));
                    historyDoc.Fields.Add(DocumentIndexField.Create("DUREE", totalSpan.ToString()));
                    historyDoc.Fields.Add(DocumentIndexField.Create("WF_INSTANCEHISTORY_ID", history.InstanceHistory[i].Id));
                    fileCabinet.PostToDocumentsRelationForDocument(historyDoc);
                }
            }


        return null;
        }
    }
    /// <summary>
    /// Holds a calendar date as three integers stored as given, without any range check.
    /// </summary>
    class DateOnly
    {
        private int year;
        private int month;
        private int day;

        public DateOnly(int year, int month, int day)
        {
            this.year = year;
            this.month = month;
            this.day = day;
        }
    }
}
