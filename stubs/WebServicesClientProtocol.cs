// Stand-in for Microsoft.Web.Services3 (WSE 3.0): only the policy name the pages set is kept.
namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol
    {
        public string PolicyName { get; private set; }

        public void SetPolicy(string policyName)
        {
            PolicyName = policyName;
        }
    }
}
