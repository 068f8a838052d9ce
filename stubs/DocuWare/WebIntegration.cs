// Stand-in for the DocuWare.WebIntegration package: builds web-client links in a plain format of its own,
// the web client's address + "/Integration?" + each parameter that was set.
using DocuWare.Web.ResourceAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DocuWare.WebIntegration
{
    public enum IntegrationType
    {
        LoadTask,
        DownloadTask
    }

    public class DWIntegrationInfo
    {
        public DWIntegrationInfo(string webClientUrl, string organizationGuid)
        {
            WebClientUrl = webClientUrl;
            OrganizationGuid = organizationGuid;
        }

        public string WebClientUrl { get; }
        public string OrganizationGuid { get; }
    }

    public class DWIntegrationUrlParameters
    {
        public DWIntegrationUrlParameters(IntegrationType integrationType)
        {
            IntegrationType = integrationType;
        }

        public IntegrationType IntegrationType { get; }
        public Guid? WorkflowInstanceId { get; set; }
        public Guid? WorkflowId { get; set; }
        public CultureInfo Culture { get; set; }
        public WorkflowRoleType? WorkflowRoleType { get; set; }
        public DownloadType? DownloadType { get; set; }
    }

    public class DWIntegrationUrl
    {
        public DWIntegrationUrl(DWIntegrationInfo info, DWIntegrationUrlParameters parameters)
        {
            var values = new Dictionary<string, object>
            {
                ["org"] = info.OrganizationGuid,
                ["p"] = parameters.IntegrationType,
                ["wfid"] = parameters.WorkflowId,
                ["wfiid"] = parameters.WorkflowInstanceId,
                ["lc"] = parameters.Culture?.Name,
                ["rl"] = parameters.WorkflowRoleType,
                ["dt"] = parameters.DownloadType
            };
            Url = info.WebClientUrl + "/Integration?" + string.Join("&",
                values.Where(v => v.Value != null).Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value.ToString())));
        }

        public string Url { get; }
    }
}

namespace DocuWare.Web.ResourceAccess
{
    public enum WorkflowRoleType
    {
        CurrentUser
    }

    public enum DownloadType
    {
        PdfAndAnnotations
    }
}
