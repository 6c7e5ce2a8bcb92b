/*
 * Exposes one event, StrandedServerException, typed with the CoreLib DeploymentFactory delegate.
 */
using Seldevel.Model;

namespace Seldevel.ExceptionManagement
{
	public interface IBoundaryExceptionService
    {
	    event CoreLib.DeploymentFactory StrandedServerException;
	}
}
