/*
 * Declares the delegate shape for canvas factories: given a Size, the delegate returns an
 * IImageCanvas to draw on.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using NGraphics;
using Utils;

namespace Seldevel.WebInterface.Services
{
    public delegate IImageCanvas CanvasCreationDelegate(Size size);
}
