/*
 * Shape of the serialized exception log: the latest bundle per hash, plus for each hash the times
 * it occurred. The lists start empty, so merging needs no null checks.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
  public class ExceptionLogState
  {
    public List<ExceptionBundle> Bundles { get; set; } = new List<ExceptionBundle>();
    public List<ExceptionOccurrence> Occurrences { get; set; } = new List<ExceptionOccurrence>();
  }

  public class ExceptionOccurrence
  {
    public string ExceptionHash { get; set; }
    public List<DateTime> OccurrenceTimestamps { get; set; } = new List<DateTime>();
  }
}
