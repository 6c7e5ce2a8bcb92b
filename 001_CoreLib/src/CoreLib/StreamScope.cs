using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Data.Sqlite;
using Seldevel.Persistence;

namespace CoreLib
{
    class StreamScope : SolutionAttribute
    {
        DirectoryType database;
        Action<Exception> errorHandler;

        public StreamScope(DirectoryType database, Action<Exception> errorHandler)
        {
            this.database = database;
            this.errorHandler = errorHandler;
        }

        public ISquad[] PublishGroup()
        {
            var result = database.ClearIcon(connection => ReadSquads(connection));
            result.Sort((first, second) => (int)RegistryQueue.PublishGroup(second.CreatedTimestamp, first.CreatedTimestamp).TotalSeconds);
            return result.ToArray();
        }

        public void QuoteDrive(int id)
        {
            database.SaveServer(connection =>
            {
                var command = connection.CreateCommand();
                try
                {
                    command.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                    command.CommandText =
                        ViewTree.PublishGroup(140741);
                    int affectCount = command.ExecuteNonQuery();
                    command.CommandText =
                        ViewTree.PublishGroup(140808);
                    affectCount = command.ExecuteNonQuery();
                    command.CommandText =
                        ViewTree.PublishGroup(140899);
                    affectCount = command.ExecuteNonQuery();
                    command.CommandText =
                        ViewTree.PublishGroup(140992);
                    affectCount = command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            });
        }

        public void NavigateControl(ISquad squad)
        {
            database.SaveServer(connection =>
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(141095),
                        squad.Guid.ToString());
                    var timestampParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(141106), Utils.SelectionContextSymbolDictionary.FindXmlFile(squad.CreatedTimestamp));
                    var descParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(36623), squad.Description);
                    if (squad.DbID == 0)
                    {
                        cmd.CommandText =
                            ViewTree.PublishGroup(141141);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        squad.DbID = PcitureSettings.PublishGroup(connection);
                    }
                    else
                    {
                        var idParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), squad.DbID);
                        cmd.CommandText =
                            ViewTree.PublishGroup(141475);
                        var affects = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                }
            });
        }

        public ISquadSession[] FindXmlFile(int squadDbId)
        {
            return database.ClearIcon(connection =>
            {
                var sessions = new List<ISquadSession>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        ViewTree.PublishGroup(141865);
                    command.Parameters.AddWithValue(ViewTree.PublishGroup(142179), squadDbId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                var session = new SquadSession()
                                {
                                    DbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(2321))),
                                    SessionID = reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(25445))),
                                    ConfigID =
                                        reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(142196))),
                                    TraceInterval = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(142213))),
                                    RunningState = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(142240)))
                                };
                                sessions.Add(session);
                            }
                            catch (Exception e)
                            {
                                errorHandler(e);
                            }
                        }
                    }
                }

                return sessions;
            }).ToArray();
        }

        public void DisableDatabase(ISquadSession session)
        {
            database.SaveServer(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        ViewTree.PublishGroup(142265);
                    command.Parameters.AddWithValue(ViewTree.PublishGroup(142699),
                        session.ConfigID);
                    var intervalParam =
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(142718), session.TraceInterval);
                    var sessionParam = command.Parameters.AddWithValue(ViewTree.PublishGroup(16559), session.SessionID);
                    var squadParam =
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(142179), session.SquadDbID);
                    var runningParam =
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(142747), session.RunningState);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        command.CommandText =
                            ViewTree.PublishGroup(142774);
                        var affect = command.ExecuteNonQuery();
                    }
                    command.Parameters.Clear();
                }
            });
        }

        public ISquad AllocateFile(string guid)
        {
            return database.ClearIcon(connection =>
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(143178);
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(141095),
                        guid);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new Squad()
                            {
                                Guid = Guid.Parse(guid),
                                DbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(2321))),
                                Description = reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(52941))),
                                CreatedTimestamp = Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(reader.GetOrdinal(ViewTree.PublishGroup(52964))))
                            };
                        }

                        return BuilderTree.colorInstance;
                    }
                }
            });
        }

        public void UncheckPane(int id)
        {
            database.SaveServer(connection =>
            {
                var cmd = connection.CreateCommand();
                try
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(143322);
                    var activeparam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();
                }
            });
        }

        public void UncheckPane(string sessionId, int squadDbId)
        {
            database.SaveServer(connection =>
            {
                var cmd = connection.CreateCommand();
                try
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(143403);
                    var squadParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), sessionId);
                    var ver = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), squadDbId);
                    var affect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.CommandText =
                        ViewTree.PublishGroup(143559);
                    var spam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), sessionId);
                    var sver = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), squadDbId);
                    var saffect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                finally
                {
                    cmd?.Dispose();
                }
            });
        }

        public void SearchBookmark(string sessionId)
        {
            database.SaveServer(connection =>
            {
                var cmd = connection.CreateCommand();
                try
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(105375);
                    var squadParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), sessionId);
                    var affect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.CommandText =
                        ViewTree.PublishGroup(105486);
                    var dspam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), sessionId);
                    var daffect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                finally
                {
                    cmd?.Dispose();
                }
            });
        }

        public void QuoteBookmark(ISquadSummary summary)
        {
            database.SaveServer(connection =>
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(141095),
                        summary.Guid.ToString());
                    var descParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(36623), summary.Description);
                    var fParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), summary.SquadDbID);
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(143727),
                        summary.IsAllTargets ? 1 : 0);
                    if (summary.DbID == 0)
                    {
                        cmd.CommandText =
                            ViewTree.PublishGroup(143754);
                        var affect = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        summary.DbID = PcitureSettings.PublishGroup(connection);
                    }
                    else
                    {
                        var idparam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), summary.DbID);
                        cmd.CommandText =
                            ViewTree.PublishGroup(144126);
                        var affect = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                }
            });
        }

        public ISquadSummary[] ClearMenuItem(int squadDbId)
        {
            return database.ClearIcon(connection =>
            {
                var summaries = new List<ISquadSummary>();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(144556);
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), squadDbId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                var summary = new SquadSummary()
                                {
                                    DbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(2321))),
                                    Guid = Guid.Parse(
                                        reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(52932)))),
                                    SquadDbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(144856))),
                                    Description = reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(52941))),
                                    IsAllTargets = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(71107))) == 1
                                            ? true
                                            : false
                                };
                                summaries.Add(summary);
                            }
                            catch (Exception e)
                            {
                                errorHandler(e);
                            }
                        }
                    }

                    cmd.CommandText =
                        ViewTree.PublishGroup(144871);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                var entry = new SquadSummaryEntry()
                                {
                                    DbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(2321))),
                                    SummaryDbID =
                                        reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(145069))),
                                    SquadDbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(144856))),
                                    SessionID = reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(25445))),
                                    HostID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(51830)))
                                };
                                var summary = summaries.FirstOrDefault(s => s.DbID == entry.SummaryDbID);
                                summary?.Entries.Add(entry);
                            }
                            catch (Exception e)
                            {
                                errorHandler(e);
                            }
                        }
                    }

                    return summaries;
                }


            }).ToArray();
        }

        public void FindAssistant(int id)
        {
            database.SaveServer(connection =>
            {
                var cmd = connection.CreateCommand();
                try
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(145088);
                    var squadParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                    var affect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.CommandText =
                        ViewTree.PublishGroup(145171);
                    var spam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                    var saffect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                finally
                {
                    cmd?.Dispose();
                }
            });
        }

        public void UnregisterPlugin(ISquadSummaryEntry entry)
        {
            database.SaveServer(connection =>
            {
                if (entry.SummaryDbID == 0)
                    throw new Exception(ViewTree.PublishGroup(145278));

                using (var cmd = connection.CreateCommand())
                {
                    if (entry.DbID == 0)
                    {
                        cmd.CommandText =
                            ViewTree.PublishGroup(145456);
                        cmd.Parameters.AddWithValue(ViewTree.PublishGroup(145790), entry.SummaryDbID);
                        var volParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), entry.SquadDbID);
                        cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), entry.SessionID);
                        cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17560), entry.HostID);
                        var affect = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        entry.DbID = PcitureSettings.PublishGroup(connection);
                    }
                    else
                    {
                        cmd.CommandText =
                            ViewTree.PublishGroup(145811);
                        var idparam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), entry.DbID);
                        cmd.Parameters.AddWithValue(ViewTree.PublishGroup(145790), entry.SummaryDbID);
                        var volParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(142179), entry.SquadDbID);
                        var sessParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), entry.SessionID);
                        var hostParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17560), entry.HostID);
                        var affect = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                }
            });
        }

        public void CloseComponent(int id)
        {
            database.SaveServer(connection =>
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(146235);
                    var idparam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
            });
        }

        public void CloseComponent(int summaryDbId, string sessionId, int hostId)
        {
            database.SaveServer(connection =>
            {
                var cmd = connection.CreateCommand();
                try
                {
                    cmd.CommandText =
                        ViewTree.PublishGroup(146328);
                    cmd.Parameters.AddWithValue(ViewTree.PublishGroup(145790), summaryDbId);
                    var colParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(16559), sessionId);
                    var verParam = cmd.Parameters.AddWithValue(ViewTree.PublishGroup(17560), hostId);
                    var affect = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                finally
                {
                    cmd?.Dispose();
                }
            });
        }

        private List<ISquad> ReadSquads(SqliteConnection connection)
        {
            var result = new List<ISquad>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    ViewTree.PublishGroup(52744);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var info = new Squad();
                            info.DbID = reader.GetInt32(reader.GetOrdinal(ViewTree.PublishGroup(2321)));
                            info.Guid = Guid.Parse(reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(52932))));
                            info.Description = reader.GetString(reader.GetOrdinal(ViewTree.PublishGroup(52941)));
                            info.CreatedTimestamp = Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(reader.GetOrdinal(ViewTree.PublishGroup(52964))));
                            result.Add(info);
                        }
                        catch (Exception e)
                        {
                            errorHandler(e);
                        }
                    }
                }
            }

            return result;
        }
    }
}
