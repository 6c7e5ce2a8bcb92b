/*
 * Views an object as a StoreLoader, returning null instead of throwing when it is not one.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace CoreLib
{
  sealed class ActivityType
  {
    internal static StoreLoader PublishGroup(Object colorInstance) { return colorInstance as StoreLoader; }
  }
}
