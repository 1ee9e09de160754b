/*
 * Tracks concurrent seats for a product code as ProductConcurrentLicenseUse rows.
 * RegisterLicenseUse first calls CanRegisterForLicense, which compares the licensed count from
 * LicenseVerification with a stored-procedure count of current uses, and creates a row only when a
 * seat is available. UpdateLicenseUse runs a stored procedure against an existing use, and
 * DisposeLicenseUse deletes that use's row. Each method opens its own named ObjectContext from the
 * supplied IDBContext and disposes it before returning.
 */
using System;
using FrameworkBO.Util;
using Neo.Core;
using Neo.Database;
using cyviRix.Prm.BusinessObject;
using cyviRix.Framework.Interfaces;

namespace cyviRix.FrameworkBO.Util
{
    public class ProductConcurrentLicenseUseService
    {
        public enum LicenseStatus
        {
            NoLicencesAvaliable,
            DoesNotHaveValidLicense,
            LicensesAvaliable
        };


        /// <summary>
        /// Five minutes, sent as 300 seconds to the in-use count unless the caller gives its own
        /// value.
        /// </summary>
        readonly TimeSpan expiredTimeSpan = new TimeSpan(0, 5, 0);


        public bool DisposeLicenseUse(IDBContext dbContext, Guid licenseUseUid)
        {
            using (ObjectContext licenseDisposalOC = dbContext.GetObjectContext("LicenseDisposal"))
            {
                // Returns false below when no row with this uid is found in the cache or data
                // store.
                ProductConcurrentLicenseUse licenseUse = licenseDisposalOC.GetObjectFromTable<ProductConcurrentLicenseUse>(licenseUseUid, ObjectContext.LoadRules.OnlyCacheOrDataStore);
                if (licenseUse != null)
                {
                    licenseUse.Delete();
                    licenseDisposalOC.SaveChanges();
                    return true;
                }
            }

            return false;
        }

        public LicenseUseResponseObject RegisterLicenseUse(IDBContext dbContext, Guid currentUserUid, string machineName, string productCode, Guid applicationInstanceUid)
        {
            // Creating a row is gated on this check, so a refused request never writes anything.
            ProductConcurrentLicenseUseService.LicenseStatus licenseStatus = CanRegisterForLicense(dbContext, applicationInstanceUid, productCode);

            var result = new LicenseUseResponseObject();
            if (licenseStatus != ProductConcurrentLicenseUseService.LicenseStatus.LicensesAvaliable)
            {
                result.LicenseStatus = licenseStatus;
                // Guid.Empty tells the caller that no use was registered.
                result.LicenseUid = Guid.Empty;
                return result;
            }

            using (ObjectContext registerLicense = dbContext.GetObjectContext("RegisterLicenseuse"))
            {
                ProductConcurrentLicenseUse licenseUse = registerLicense.CreateObject<ProductConcurrentLicenseUse>();
                licenseUse.UserUid = currentUserUid;
                licenseUse.MachineName = machineName;
                licenseUse.ProductCode = productCode;
                licenseUse.ApplicationInstanceUid = applicationInstanceUid;
                registerLicense.SaveChanges();
                result.LicenseStatus = LicenseStatus.LicensesAvaliable;
                // The uid is read only after SaveChanges. The caller passes it to UpdateLicenseUse
                // and DisposeLicenseUse.
                result.LicenseUid = licenseUse.ProductConcurrentLicenseUseUid;
                return result;
            }
        }

        public bool UpdateLicenseUse(IDBContext dbContext, Guid licenseUseUid)
        {
            using (ObjectContext updateLicenseUse = dbContext.GetObjectContext("UpdateLicenseUse"))
            {
                var command = new DbObjectContextCommand("dbo.UpdateProductConcurrentLicenseUse");
                command.AddParameter("@productConcurrentLicenseUseUid", licenseUseUid);

                // The scalar result is cast to int, and any value above zero counts as an update.
                var rowsUpdated = (int)updateLicenseUse.DbDataStore.ExecuteScalar(command);
                return rowsUpdated > 0;
            }
        }

        public ProductConcurrentLicenseUseService.LicenseStatus CanRegisterForLicense(IDBContext dbContext, Guid applicationInstanceUid, string productCode)
        {
            using (ObjectContext oc = dbContext.GetObjectContext("CanRegisterForLicense"))
            {
                int maxConcurrentLicenses = GetMaxNumberOfLicenses(dbContext, productCode);
                // A licensed count of zero or less means the product has no valid license at all.
                if (maxConcurrentLicenses <= 0)
                {
                    return LicenseStatus.DoesNotHaveValidLicense;
                }

                // An instance that already holds any use is let through without counting. For
                // example, with 3 licenses and 3 in use, the same instance still gets
                // LicensesAvaliable.
                if (HasAnyLicencesUsedBySameApplication(oc, applicationInstanceUid))
                {
                    return LicenseStatus.LicensesAvaliable;
                }

                int licencesInUse = GetNumberOfLicensesInUse(dbContext, productCode);
                // The comparison is strict. With a maximum of 5, 4 uses give LicensesAvaliable and
                // 5 give NoLicencesAvaliable. A count of -1 from a failed query is treated as a
                // free seat.
                if (maxConcurrentLicenses > licencesInUse)
                {
                    return LicenseStatus.LicensesAvaliable;
                }

                return LicenseStatus.NoLicencesAvaliable;
            }
        }

        int GetNumberOfLicensesInUse(IDBContext dbContext, string productCode, int? expiredTimeSpanInSeconds = null)
        {
            using (var oc = dbContext.GetObjectContext("GetNumberOfLicenses"))
            {
                var command = new DbObjectContextCommand("dbo.GetNumberOfProductLicensesInUse");
                command.AddParameter("@productCode", productCode);
                // When no override is given, this falls back to 300 seconds.
                command.AddParameter("@timespanInSeconds", expiredTimeSpanInSeconds ?? expiredTimeSpan.TotalSeconds);

                var result = oc.ExecuteScalar(command);
                // A null, DBNull or non-int result becomes -1 rather than throwing.
                if (result == null ||
                    result == System.DBNull.Value ||
                    !(result is int))
                {
                    return -1;
                }

                return (int)result;
            }
        }

        int GetMaxNumberOfLicenses(IDBContext dbContext, string productCode)
        {
            var licenseVerification = new LicenseVerification();
            int maxLicenses = licenseVerification.GetLicenseCount(dbContext, productCode);
            return maxLicenses;
        }

        bool HasAnyLicencesUsedBySameApplication(ObjectContext oc, Guid applicationInstanceUid)
        {
            var licenseUseSpec = new FetchSpecification<ProductConcurrentLicenseUse>(oc);
            // The filter uses only the instance uid, so a use under any product code matches.
            licenseUseSpec.Qualifier = Qualifier.Format("ApplicationInstanceUid = {0}", applicationInstanceUid);

            return oc.CountObjects(licenseUseSpec) > 0;
        }

    }

    /// <summary>
    /// Holds what RegisterLicenseUse returns: the status, plus the new use's uid on success.
    /// </summary>
    public class LicenseUseResponseObject
    {
        public ProductConcurrentLicenseUseService.LicenseStatus LicenseStatus { get; set; }

        public Guid LicenseUid { get; set; }
    }
}
