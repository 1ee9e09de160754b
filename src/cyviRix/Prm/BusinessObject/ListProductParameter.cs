using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ProductParameterUid")]
    public partial class ListProductParameter : ListProductParameterBase
    {
        public ListProductParameter(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// The value of the parameter named parameterName: BoolValue for bool, StringValue for
        /// string. A missing parameter gives default(T).
        /// </summary>
        public static T GetParameterValue<T>(ObjectContext context, string parameterName)
        {
            ListProductParameter parameter = new ListProductParameterFactory(context).FindFirst("ParameterName = {0}", parameterName);
            if (parameter == null)
                return default(T);
            if (typeof(T) == typeof(bool))
                return (T)(object)parameter.BoolValue;
            return (T)(object)parameter.StringValue;
        }

        /// <summary>
        /// Stores value in the parameter named parameterName (BoolValue for bool, StringValue
        /// otherwise), creating the parameter when it does not exist; saves when saveChanges is set.
        /// </summary>
        public static void SetParameterValue<T>(ObjectContext context, string parameterName, T value, bool saveChanges)
        {
            ListProductParameterFactory factory = new ListProductParameterFactory(context);
            ListProductParameter parameter = factory.FindFirst("ParameterName = {0}", parameterName);
            if (parameter == null)
            {
                parameter = factory.CreateObject(Guid.NewGuid());
                parameter.ParameterName = parameterName;
            }
            if (typeof(T) == typeof(bool))
                parameter.BoolValue = (bool)(object)value;
            else
                parameter.StringValue = value == null ? null : value.ToString();
            if (saveChanges)
                context.SaveChanges(true, 30);
        }
    }

    public class ListProductParameterFactory : ObjectFactory<ListProductParameter>
    {
        public ListProductParameterFactory(ObjectContext context) : base(context) { }
    }
}
