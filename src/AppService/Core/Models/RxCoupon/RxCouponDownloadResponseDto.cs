/*
 * Says whether a coupon is available, with the visit medication and education form ids.
 */
using System;

namespace AppService.Core.Models.RxCoupon
{
    public class RxCouponDownloadResponseDto
    {
        public bool IsAvailable { get; set; }
        public Guid RelVisitMedicationUid { get; set; }
        public Guid VisitEduFormUid { get; set; }
    }
}
