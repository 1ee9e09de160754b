using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using Framework;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.Util.DataFormatters.ContentSourceFormatters.FormatterDtos;

namespace FrameworkBO.Util.DataFormatters.ContentSourceFormatters
{
    public class VisitFormatter : ContentSourceFormatterBase
    {
        /// <summary>
        /// IMPORTANT NOTE, These values can not be changed as they are tied to the MASTER_CONTENT_SOURCE dynamicIDXML column
        /// </summary>
        public static readonly string NextAppointmentsTypeValue = "NextAppointmentsTypeValue";
        public static readonly string NextAppointmentsNumberValue = "NextAppointmentsNumberValue";

        public VisitFormatter(FormatterInfoDto formatterInfoDto) : base(formatterInfoDto)
        {

        }

        #region Public Next Appointments List

        /// <summary>
        /// The appointment rows limit exposed to callers. The formatting here does not apply it.
        /// </summary>
        public static readonly int MaxAppointmentRows = 50;

        public enum NextAppointmentSelectionType
        {
            Amount = 0,
            Days = 1
        }

        /// <summary>
        /// Produces "Type_Amount", for example "Days_7". The text must match the dynamic ids stored
        /// in the content source XML.
        /// </summary>
        public static string CreateNextAppointmentDynamicId(NextAppointmentSelectionType type, int amount) 
        {
            return string.Format("{0}_{1}", type, amount);
        }

        /// <summary>Create a Xml element representing the amount of Next Appointments that must be shown</summary>
        /// <param name="fieldName">Xml element name</param>
        /// <param name="type">The selection type i.e. Amount or Days</param>
        /// <param name="amount">amount will be activities or days</param>
        /// <param name="appointmentList">This is the entire list of appointments for the visit, it will be filtered accoriding to paramaters</param>
        public void FormatNextAppointmentsListAll(string fieldName, NextAppointmentSelectionType type, int amount, List<Appointment> appointmentList)
        {
            //This static dynamicId is being used in MASTER_CONTENT_SOURCE XML to select based on matching strings
            //This method will need to be changed if these strings change in MASTER_CONTENT_SOURCE XML
            List<KeyValuePair<String, String>> attributes = new List<KeyValuePair<String, String>>
            {
                new KeyValuePair<String, String>(ContentSourceFormatterBase.DynamicId, CreateNextAppointmentDynamicId(type, amount)),
            };

            // The list keeps the upcoming appointments within amount days (Days) or the first amount of them (Amount).
            var upcoming = appointmentList.Where(a => a.StartDateTime > DateTime.Now).OrderBy(a => a.StartDateTime);
            var fieldValue = FormatAppointmentList((type == NextAppointmentSelectionType.Days
                ? upcoming.Where(a => a.StartDateTime <= DateTime.Now.AddDays(amount)) : upcoming.Take(amount)).ToList());
            // The DynamicId attribute is present, so the element is written even when there are no
            // upcoming appointments.
            FormatElementWithAttributes(fieldName, fieldValue, attributes, true); 
        }

        /// <summary>
        /// Keeps only appointments that start after the current local time. Each one becomes a line
        /// ending in a newline tag. The result is empty when none qualify.
        /// </summary>
        protected string FormatAppointmentList(List<Appointment> appointmentList)
        {
            List<String> appointmentStringList = new List<String>();
            foreach (var appointment in appointmentList)
            {
                if (appointment.StartDateTime > DateTime.Now)
                {
                    DateTime date = appointment.StartDateTime;
                    var serviceSiteName = string.Empty;
                    var providerFullNameFormal = string.Empty;

                    // Site and provider names are used only when their ids are set and the loaded
                    // objects have names. Otherwise the part is left blank.
                    if (appointment.ServiceSiteUid != Guid.Empty)
                    {
                        if (appointment.ServiceSite?.Name != null)
                        {
                            serviceSiteName = appointment.ServiceSite.Name;
                        }
                    }

                    if (appointment.ProviderUid != Guid.Empty)
                    {
                        if (appointment.Provider?.Person?.FullNameFormal != null)
                        {
                            providerFullNameFormal = appointment.Provider.Person.FullNameFormal;
                        }
                    }

                    appointmentStringList.Add(FormatNextAppointment(date, serviceSiteName, providerFullNameFormal));
                }
            }

            string appointments = string.Empty;
            if (appointmentStringList.Count > 0)
            {
                appointments = NewLineSeparatedList(appointmentStringList);
            }

            return appointments;
        }

        /// <summary>
        /// Gives "date time At: site With: provider", and blank parts are omitted. The date uses
        /// 12-hour time with an AM or PM marker.
        /// </summary>
        protected string FormatNextAppointment(DateTime startDateTime, string serviceSiteName, string providerFullNameFormal)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(startDateTime.ToString(dateFormatNumbersTime));
            if (!string.IsNullOrEmpty(serviceSiteName))
            {
                builder.Append(" At: ");
                builder.Append(serviceSiteName);
            }
            if (!string.IsNullOrEmpty(providerFullNameFormal))
            {
                builder.Append(" With: ");
                builder.Append(providerFullNameFormal);
            }

            return builder.ToString();
        }

        #endregion
    }
}
