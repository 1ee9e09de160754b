/*
 * Supplies the IEmailSvc to use for a given object context.
 */
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IEmailSvcFactory
    {
        IEmailSvc GetEmailSvc(ObjectContext objectContext);
    }
}
