/*
 * Fetches a find control behavior by id and tests whether a given behavior is dynamic.
 */
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDynamicFindControlService
    {
        ListFindControlBehavior GetListFindControlBehavior(ObjectContext oc, string Id);
        bool IsDynamicFindControlBehavior(ListFindControlBehavior find);
    }
}
