/*
 * Three provisioning profile modes; Automatic is first and so is the default.
 */
namespace IxbeLor.Core.Utils
{
    public enum InnerProvisioningProfileType
    {
        Automatic,
        Development,
        Distribution
    }
}
