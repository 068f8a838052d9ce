/*
 * Exposes ASMX web methods that turn DocuWare workflow data into Web Client integration URLs or
 * trigger history export. Each method opens a fresh connection through Docuware.Connect, takes the
 * first organization and builds a DWIntegrationInfo from the server base address plus /WebClient
 * and the organization GUID. GetTasksDoc and GetTasksWF walk the workflows returned by
 * GetWorkflows to build LoadTask or DownloadTask URLs, while GetHistory hands its arguments to
 * GetWorkflowHistory.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Globalization;
using DocuWare.Web.ResourceAccess;
using DocuWare.WebIntegration;
using System.Web.UI;
using DocuWare.Web.Schema.Dialogs;

namespace ListeTacheWF
{
    /// <summary>
    /// Description résumée de TaskWF
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class TaskWF : System.Web.Services.WebService
    {
        [WebMethod]
        public String GetTasksDoc(Int32 docId)
        {
            // Nothing is shared between requests; every call connects again.
            var connection = DemoFacture.Docuware.Connect();
             
            var org = connection.Organizations[0];
            
            //Get your web client url. Your Root CommunityURL + "/WebClient"
            var webClientUrl = connection.HttpClient.BaseAddress.AbsoluteUri + "/WebClient";
          
            var orgGuid = org.Guid;
            
            var workFlows = DemoFacture.Docuware.GetWorkflows(org);

            //Technical information about the current installation of DocuWare.
            var integrationInfo = new DWIntegrationInfo(webClientUrl, orgGuid);

            // Returns the LoadTask URL of the first task, in workflow then task order, whose DocId
            // matches; null when none does.
            foreach (var workFlow in workFlows.Workflow)
            {
                var tasks = DemoFacture.Docuware.GetTasks(workFlow);
                foreach (var task in tasks.Task)
                {
                    if(task.DocId == docId ) { 
                    var parameters = new DWIntegrationUrlParameters(IntegrationType.LoadTask)
                    {

                        //The id of the WorkflowInstance
                        WorkflowInstanceId = Guid.Parse(task.InstanceId),

                        //The id of the workflow
                        WorkflowId = Guid.Parse(workFlow.Id),

                        Culture = new CultureInfo("en-US"),
                        
                    };

                    var integrationUrl = new DWIntegrationUrl(integrationInfo, parameters);

                    return integrationUrl.Url;

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds one DownloadTask URL per workflow, in workflow order, for the current user's
        /// tasks as PDF with annotations; no workflows yield an empty list.
        /// </summary>
        [WebMethod]
        public List<String> GetTasksWF() {

            var connection = DemoFacture.Docuware.Connect();
            var org = connection.Organizations[0];
            var webClientUrl = connection.HttpClient.BaseAddress.AbsoluteUri + "/WebClient";
            var orgGuid = org.Guid;
            var workFlows = DemoFacture.Docuware.GetWorkflows(org);
            var listeURI = new List<String>();
            //setting up the integration link between docuware and my applival
            var integrationInfo = new DWIntegrationInfo(webClientUrl, orgGuid);

            
            foreach (var workFlow in workFlows.Workflow)
            {
                var parameters = new DWIntegrationUrlParameters(IntegrationType.DownloadTask)
                {
                    WorkflowRoleType = WorkflowRoleType.CurrentUser,


                    //The id of the workflow
                    WorkflowId = Guid.Parse(workFlow.Id),

                    Culture = new CultureInfo("en-US"),

                    DownloadType = DownloadType.PdfAndAnnotations

                };

                var integrationUrl = new DWIntegrationUrl(integrationInfo, parameters);

               

                

                listeURI.Add(integrationUrl.Url);

            }
            return listeURI;
        }
        /// <summary>
        /// The records are written to the history cabinet by GetWorkflowHistory; the returned
        /// string is what it returns, which is null.
        /// </summary>
        [WebMethod]
        public String GetHistory(int docId, string nameWF) {
            var connection = DemoFacture.Docuware.Connect();
            var org = DemoFacture.Docuware.GetOrganization(connection);
            

            
            return DemoFacture.Docuware.GetWorkflowHistory(docId, nameWF, connection, org);
        }
    }

}
