// Stands in for the outside Cyvatra.Libraries.CSharp library (no registry serves it): called members only.
using System;

namespace Cyvatra.Libraries.CSharp.Abstractions.Reports
{
	public interface IBugReporter
	{
		void ProcessException(string tag, Exception exception, string message);
	}
}
