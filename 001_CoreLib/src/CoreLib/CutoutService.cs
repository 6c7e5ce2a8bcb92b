/*
 * Declares TemplateService, a delegate type whose only argument is an
 * ICloudConnectBetaStatusChangedArgs.
 */
using Seldevel.Controller;

namespace CoreLib;

public delegate void TemplateService(ICloudConnectBetaStatusChangedArgs args);
