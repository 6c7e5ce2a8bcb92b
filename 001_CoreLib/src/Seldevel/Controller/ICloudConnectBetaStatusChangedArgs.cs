/*
 * Carries one Enabled flag; CoreLib.TemplateService delegates receive it.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface ICloudConnectBetaStatusChangedArgs
{
    [Member(1)]
    bool Enabled { get; set; }
}
