using System;
using System.Threading.Tasks;
using AppService.Core.Models.RxCoupon;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.RxCoupon.Interfaces
{
    /// <summary>
    /// Coupons for a prescribed medication: the coupon document is fetched from the coupon service
    /// and kept with the visit, and coupon transactions are confirmed back to the service.
    /// </summary>
    public interface IRxCouponService
    {
        /// <summary>
        /// Nothing is saved; the caller saves the context.
        /// </summary>
        Task<RxCouponDownloadResponseDto> GetRxDocumentsAsync(ObjectContext objectContext, RelVisitMedication rvm, string loginName);

        Task<RxCouponDownloadResponseDto> GetRxDocumentsAsync(ObjectContext objectContext, Guid relVisitMedicationUid, string loginName);

        /// <summary>
        /// Confirms an OptimizeRx coupon transaction in the given mode (for example "esend").
        /// </summary>
        bool SendOptimizeRxConfirmation(string transId, string method);

        /// <summary>
        /// Confirms one program of an LDM coupon transaction.
        /// </summary>
        bool SendLdmConfirmation(string transId, string type, string programId);
    }
}
