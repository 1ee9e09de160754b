/*
 * Adds an ObjectContext extension that returns a disposable wrapper around either a new child
 * context or the given context itself.
 */
using AppService.Core.Exceptions;
using AppService.Frameworks.Core.Wrappers;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;

namespace cyviRix.FrameworkBO.Extensions
{
	public static class ObjectContextExtensions
	{
		public static ConditionalDisposable<ObjectContext> CreateChildContextIfNecessary(this ObjectContext context,
			                                                                               string caller)
		{
			Throw.IfNull(context, "context");

			// A context whose DataSet already holds tables gets a child named after the caller; an
			// empty one is reused, and the flag records which case the wrapper holds.
			var childContextRequired = context.DataSet.Tables.Count > 0;
			var workingContext = childContextRequired
				                  ? ObjectContextFactory.CreateChildContext(context, caller)
				                  : context;

			return new ConditionalDisposable<ObjectContext>(workingContext, childContextRequired);
		}
	}
}
