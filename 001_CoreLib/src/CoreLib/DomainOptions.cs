/*
 * Views an object as CollectorSettings, or null when it is another type.
 */
using Seldevel.Controller;
using System;

namespace CoreLib
{
  sealed class DomainOptions
  {
      internal static CollectorSettings PublishGroup(Object colorInstance) => colorInstance as CollectorSettings;
  }
}
