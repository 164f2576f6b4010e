/*
 * Talks to the competition's PostgreSQL database through Npgsql on behalf of one judge. It tests
 * the connection and reads competition details and version flags, loads the entrant now on the
 * judge's panel with any deductions already saved, saves new deductions, and updates panel and
 * judge status. Each public method opens its own short-lived connection from the current settings
 * and writes its results into the shared Scores object. Failures are not thrown: they are left in
 * LastSQLError, LastFriendlyError and LastInfoMessage for the caller to show, and success is
 * reported by the return value or LoadedOK. GetCompInfoAsync sets the flags that shape the later
 * queries, so it needs to run first.
 */
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;

using static System.Console;

//Npgsql database classes
using Npgsql;

namespace T_Judge
{
    public class Data
    {
        /// <summary>
        /// Set false at the start of GetCurrentEntrantAsync and true only when the entrant,
        /// deductions and both status updates succeed; GetCompInfoAsync also sets it true on
        /// success.
        /// </summary>
        public bool LoadedOK = false;

        //====================================================================================
        // Build the database connection string from the current settings
        //====================================================================================
        private string BuildConnectionString()
        {
            // Rebuilt on every call, so changes to the server, database or credentials in Settings
            // apply to the next connection. Npgsql takes these values in seconds: 5 to connect, 5
            // per command, and a keepalive every 30.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder
            {
                Host = settings.DBServer,
                Database = settings.DBName,
                Username = settings.DBUser,
                Password = settings.DBPass,
                Timeout = 5,
                CommandTimeout = 5,
                KeepAlive = 30
            };
            return builder.ConnectionString;
        }
        //====================================================================================
        // Open a connection to the competition database
        //====================================================================================
        private async Task<NpgsqlConnection> OpenConnectionAsync(System.Threading.CancellationToken ct)
        {
            // The caller owns the returned open connection and must dispose it; every caller here
            // wraps it in a using block.
            NpgsqlConnection conn = new NpgsqlConnection(BuildConnectionString());
            await conn.OpenAsync(ct);
            return conn;
        }

        /// <summary>
        /// Captured once when Data is constructed, so App must have created Settings and Scores
        /// before Data, and a later replacement of App.settings or App.scores is not seen here.
        /// </summary>
        private readonly Settings settings = (Application.Current as App).settings;
        private readonly Scores scores = (Application.Current as App).scores;
        /// <summary>
        /// LastSQLError holds the technical or cleaned-up database text, LastFriendlyError names
        /// the step that was running when a failure happened, and LastInfoMessage explains a
        /// refusal that is not an error, such as no entrant or scores already approved.
        /// </summary>
        public string LastSQLError = "";
        public string LastFriendlyError = "";
        public string LastInfoMessage = "";

        public Data()
        {
        }

        //====================================================================================
        // Clear the competition name
        //====================================================================================
        public void ResetCompetition()
        {
            scores.Competition = "";
        }
        //====================================================================================
        // Create a blank set of scores
        //====================================================================================
        public void ResetScores()
        {
            scores.GymnastName = "";
            scores.ClubName = "";
            scores.Grade = "";
            scores.Gender = "";
            scores.AgeGroup = "";
            scores.ClassName = "";
            scores.GymnastID = 0;
            scores.Round = 1;
            // Clears D1 to D11 (indices 0 to 10) to -1, the same value used when no saved row
            // exists; the twelfth slot, Discipline and NumSkills are left as they were.
            for (int i = 0; i < 11; i++) scores.Deductions[i] = -1;
            scores.Recalculate();
        }
        //====================================================================================
        // Add round/concurrent qualifiers to the panel set up
        //====================================================================================
        private string FilterRoundSQL()
        {
            // Returns extra WHERE conditions on PanelStatus, so the query it is appended to must
            // include that table. With PassNumber 2 and concurrent support it gives " and
            // PanelStatus.Round = 2 and PanelStatus.Concurrent = 'Yes'"; with PassNumber 0 it
            // gives " and PanelStatus.Concurrent = 'No'", or nothing when the database lacks
            // concurrent support.
            string sql = "";
            if (settings.PassNumber > 0)
            {
                sql += " and PanelStatus.Round = " + String.Format("{0:d}", settings.PassNumber);
                if (scores.HasConcurrent) sql += " and PanelStatus.Concurrent = 'Yes'";
            }
            else
            {
                if (scores.HasConcurrent) sql += " and PanelStatus.Concurrent = 'No'";
            }
            return sql;
        }
        //====================================================================================
        // Return the number of skills for this round (or the discipline default if not specified)
        //====================================================================================
        private static int SkillsForRound(string Discipline, string Skills, int Round)
        {
            int maxskills;
            // The default is 2 skills for DMT, 8 for TUM and 10 for any other discipline.
            if (Discipline == "DMT") maxskills = 2;
            else if (Discipline == "TUM") maxskills = 8; else maxskills = 10;
            int NSkills = maxskills;
            // Skills holds one digit per round, so round 2 of "86" gives 6. A string shorter than
            // Round, a non-digit character, or a Round below 1 (Substring then throws and the
            // exception is caught) all keep the default. One digit caps the count at 9.
            if (Skills.Length >= Round)
            {
                try
                {
                    NSkills = int.Parse(Skills.Substring(Round - 1, 1));
                }
                catch { }
            }
            return NSkills;
        }
        //====================================================================================
        // Get the current information for the next entrant on the panel
        //====================================================================================
        public async Task<bool> GetCurrentEntrantAsync(System.Threading.CancellationToken ct)
        {
            string ClassSkills = "";
            string ConcurrentWarning = "";
            LoadedOK = false;
            try
            {
                WriteLine("=======================>Getting next entrant data");
                // LastFriendlyError is set before each stage so that, if an exception jumps to the
                // catch, it still names the stage that failed; each successful stage replaces or
                // clears it.
                LastFriendlyError = "Unable to connect to the TScore competition database. Please check the server address and database name";
                string SQL = "SELECT Name, Club, Grade, Gender, AgeGroup, Class, Discipline, Entrant, Round ";
                // Label and Skills are added only when GetCompInfoAsync found a database version
                // that supports them, and their values are then read at fixed positions 9 and 10.
                if (scores.HasLabels) SQL += ", Label ";
                if (scores.HasNumSkills) SQL += ", Skills ";
                SQL += " FROM Entrants, Classes, PanelStatus";
                SQL += " where Entrants.ClassID = Classes.ClassID";
                SQL += " and   Entrants.ID  = PanelStatus.Entrant";
                SQL += " and   PanelStatus.panel = " + settings.Panel.ToString();
                SQL += FilterRoundSQL();
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn))
                    {
                        using (NpgsqlDataReader reader = await cmd.ExecuteReaderAsync(ct))
                        {
                            // Only the first matching row is used.
                            if (!await reader.ReadAsync(ct))
                            {
                                //We didn't find anything
                                ResetScores();
                                LastInfoMessage = "There is currently no gymnast selected for scoring";
                                // With PassNumber 2 on panel 3 this builds "There is currently no
                                // gymnast selected for scoring pass 2 on panel 3" plus the hint to
                                // check Round/Pass. Both error fields are cleared so the caller
                                // shows it as information.
                                if (settings.PassNumber > 0)
                                {
                                    LastInfoMessage += " pass " + String.Format("{0:d}", settings.PassNumber);
                                    ConcurrentWarning = "\nCheck the Round/Pass in Settings";
                                }
                                LastInfoMessage += " on panel " + String.Format("{0:d}", settings.Panel);
                                LastInfoMessage += ConcurrentWarning;
                                LastSQLError = "";
                                LastFriendlyError = "";
                                WriteLine("=======================>Load error: " + LastInfoMessage + " \n");
                                return false;
                            }
                            else
                            {
                                LastFriendlyError = "Error reading the current gymnast's details.";
                                scores.GymnastName = reader[0].ToString();
                                scores.ClubName = reader[1].ToString();
                                scores.Grade = reader[2].ToString();
                                scores.Gender = reader[3].ToString();
                                scores.AgeGroup = reader[4].ToString();
                                scores.ClassName = reader[5].ToString();
                                scores.Discipline = reader[6].ToString();
                                scores.GymnastID = Utils.SafeStringToInt(reader[7].ToString(), 0);
                                // A fixed pass from Settings overrides the round stored in
                                // PanelStatus; otherwise an unreadable round defaults to 1.
                                if (settings.PassNumber > 0)
                                {
                                    scores.Round = settings.PassNumber;
                                }
                                else
                                {
                                    scores.Round = Utils.SafeStringToInt(reader[8].ToString(), 1);
                                }
                                if (scores.HasLabels) scores.GymnastLabel = reader[9].ToString();
                                // Without Skills support ClassSkills stays empty, so
                                // SkillsForRound falls back to the discipline default.
                                if (scores.HasNumSkills) ClassSkills = reader[10].ToString();
                                scores.NumSkills = SkillsForRound(scores.Discipline, ClassSkills, scores.Round);
                                // Deductions are blanked and recalculated before the saved row is
                                // read, so a failure in the next query leaves blank scores rather
                                // than the previous gymnast's.
                                for (var i = 0; i < 11; i++) scores.Deductions[i] = -1;
                                scores.Recalculate();
                                LastSQLError = "";
                                LastFriendlyError = "";
                                // The reader is closed before cmd is reused on the same
                                // connection, since Npgsql allows only one open reader per
                                // connection.
                                reader.Close();
                                WriteLine("=======================>Read " + scores.GymnastName + " Ok");
                                LastFriendlyError = "Error reading the current gymnast's deductions.";
                                SQL = "SELECT D1, D2, D3, D4, D5, D6, D7, D8, D9, D10, D11, Entrant FROM Scores ";
                                SQL += " WHERE Round = " + scores.Round.ToString();
                                // ABS matches both the positive entrant row and the negated one
                                // that SaveScoresAsync writes; ORDER BY Entrant puts the negative
                                // one first, so for entrant 42 the row for -42 is read before the
                                // row for 42.
                                SQL += " AND ABS(Entrant) = " + scores.GymnastID.ToString();
                                SQL += " AND Judge = " + settings.JudgeNumber.ToString();
                                SQL += " ORDER BY Entrant";
                                cmd.CommandText = SQL;
                                using (NpgsqlDataReader reader2 = await cmd.ExecuteReaderAsync(ct))
                                {
                                    if (reader2.Read())
                                    {
                                        for (var i = 0; i < 11; i++)
                                        {
                                            // An unreadable deduction becomes 1, not -1.
                                            scores.Deductions[i] = Utils.SafeStringToInt(reader2[i].ToString(), 1);
                                        }
                                    }
                                    else
                                    {
                                        for (var i = 0; i < 11; i++) scores.Deductions[i] = -1;
                                    }
                                    // The twelfth value is derived from D11: 10 when D11 is
                                    // positive, otherwise 0; Recalculate then runs on the full
                                    // set.
                                    scores.Deductions[11] = (scores.Deductions[10] > 0) ? 10 : 0;
                                    scores.Recalculate();
                                    reader2.Close();
                                    WriteLine("=======================>Read scores for " + scores.GymnastName + " Ok");
                                    //Set the panel status for this entrant
                                    LastFriendlyError = "Error updating the panel status.";
                                    SQL = "UPDATE PanelStatus";
                                    // Moves this judge's status for the entrant and round from
                                    // 'NoConnect' to 'NoScore'; rows already in any other state
                                    // are untouched.
                                    SQL += "   SET StatusJ" + settings.JudgeNumber.ToString() + "= 'NoScore' ";
                                    SQL += " WHERE Round   = " + scores.Round.ToString();
                                    SQL += " AND StatusJ" + settings.JudgeNumber.ToString() + "= 'NoConnect'";
                                    SQL += " AND Entrant = " + scores.GymnastID.ToString();
                                    cmd.CommandText = SQL;
                                    await cmd.ExecuteNonQueryAsync(ct);
                                    WriteLine("=======================>Panel status updated");
                                    //Set the TStamp for this entrant
                                    LastFriendlyError = "Error updating the panel 'last changed' status.";
                                    // The timestamp is refreshed for every PanelStatus row of this
                                    // entrant and round, whatever the judge.
                                    SQL = "UPDATE PanelStatus";
                                    SQL += "   SET TStamp = now() ";
                                    SQL += " WHERE Round   = " + scores.Round.ToString();
                                    SQL += " AND Entrant = " + scores.GymnastID.ToString();
                                    cmd.CommandText = SQL;
                                    await cmd.ExecuteNonQueryAsync(ct);
                                    LastSQLError = "";
                                    LastFriendlyError = "";
                                    LoadedOK = true;
                                    WriteLine("=======================>New gymnast loaded ok");
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellations land here too; LastFriendlyError keeps the stage message and
                // LoadedOK stays false.
                LastSQLError = e.ToString();
                CleanupSQLError();
            }
            return LoadedOK;
        }
        //====================================================================================
        // Update the Panel Status for an entrant
        //===================================================================================
        public async Task<bool> SetPanelStatusAsync(int Judge, String GymnastID, string Status, System.Threading.CancellationToken ct)
        {
            LastSQLError = "";
            LastFriendlyError = "";
            string SQL;
            // A positive Judge updates that judge's column (Judge 2 sets StatusJ2); 0 or less
            // updates the panel's overall Status. Only the value is a parameter, and a null Status
            // is stored as an empty string.
            if (Judge > 0) SQL = "UPDATE PanelStatus set StatusJ" + Judge.ToString() + "= @status";
            else SQL = "UPDATE PanelStatus set Status= @status";
            SQL += " , TStamp = now() ";
            // The WHERE clause is limited to the panel and the round filter, so every matching
            // PanelStatus row on this panel is updated, not one chosen entrant.
            SQL += " WHERE Panel = " + settings.Panel.ToString();
            SQL += FilterRoundSQL();
            try
            {
                // Opens its own connection, so when SaveScoresAsync calls it a second connection
                // is used while the first is still open. Errors are cleared on entry, so a true
                // result leaves no messages.
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    using (NpgsqlCommand command = conn.CreateCommand())
                    {
                        command.CommandText = SQL;
                        command.Parameters.AddWithValue("status", Status ?? "");
                        await command.ExecuteNonQueryAsync(ct);
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                LastFriendlyError = "Panel status update cancelled or timed out.";
                LastSQLError = "Operation cancelled";
            }
            catch (Exception e)
            {
                LastSQLError = e.ToString();
                CleanupSQLError();
                LastFriendlyError = "Error updating the panel status";
            }
            return false;
        }
        //====================================================================================
        // Mark this panel as joined
        //===================================================================================
        public async Task SetPanelJoinedAsync(String Status, System.Threading.CancellationToken ct)
        {
            try
            {
                string SQL;
                // Sets this judge's BindJ column for the panel in Panels. A failure leaves the raw
                // e.Message in LastSQLError and nothing is returned, so callers can only detect it
                // through the error fields, which success does not clear.
                SQL = "UPDATE Panels set BindJ" + settings.JudgeNumber.ToString() + "= @status";
                SQL += " WHERE Panel = " + settings.Panel.ToString();
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn))
                    {
                        cmd.Parameters.AddWithValue("status", Status ?? "");
                        await cmd.ExecuteNonQueryAsync(ct);
                    }
                }
            }
            catch (Exception e)
            {
                LastSQLError = e.Message;
                LastFriendlyError = "Error updating the Panel 'Joined' status.";
            }
        }
        //====================================================================================
        // Save the Scores for the current entrant to the database
        //====================================================================================
        public async Task<bool> SaveScoresAsync(System.Threading.CancellationToken ct)
        {
            bool SavedOK = false;
            LastSQLError = "";
            LastFriendlyError = "";
            LastInfoMessage = "";
            try
            {
                LastFriendlyError = "Unable to connect to the competition database. Please check the network connection, database and server settings.";
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    // The inner try handles failures after connecting and the outer one failures
                    // while connecting; both reach the final CleanupSQLError.
                    using (NpgsqlCommand command = conn.CreateCommand())
                    {
                        //First check that scores can still be accepted for this panel / round etc
                        try
                        {
                            LastFriendlyError = "Unable to read the panel status.";
                            String SQL = "SELECT Status FROM PanelStatus WHERE Panel   = " + settings.Panel.ToString();
                            SQL += FilterRoundSQL();
                            command.CommandText = SQL;
                            using (NpgsqlDataReader reader = await command.ExecuteReaderAsync(ct))
                            {
                                if (await reader.ReadAsync(ct))
                                {
                                    // An 'Approved' status on the first matching row means the
                                    // scores are no longer taken. A panel with no matching row
                                    // also refuses, and both cases return false with
                                    // LastInfoMessage set.
                                    if (reader[0].ToString() == "Approved")
                                    {
                                        LastInfoMessage = "The scores for this competitor have already been accepted. \nPlease notify the chair if you need to amend them.";
                                        CleanupSQLError();
                                        return false;
                                    }
                                }
                                else
                                {
                                    LastInfoMessage = "This panel is not currently accepting scores";
                                    if (settings.PassNumber > 0) LastInfoMessage += " for pass " + String.Format("{0:d}", settings.PassNumber);
                                    LastInfoMessage += "\nPlease notify the computer recorder.";
                                    CleanupSQLError();
                                    return false;
                                }
                                // Closed before the same command runs the DELETE on this
                                // connection.
                                reader.Close();
                                LastFriendlyError = "Error clearing out the old scores before update.";
                                // Saved rows use the negated entrant ID, so entrant 42 in round 1
                                // on panel 3 for judge 2 is stored as Entrant -42. The old row for
                                // that key is deleted first, so saving again replaces it instead
                                // of adding a duplicate.
                                SQL = "DELETE FROM Scores ";
                                SQL += " where Entrant = -" + scores.GymnastID.ToString();
                                SQL += " and   Round   = " + scores.Round.ToString();
                                SQL += " and   Panel   = " + settings.Panel.ToString();
                                SQL += " and   Judge   = " + settings.JudgeNumber.ToString();
                                command.CommandText = SQL;
                                await command.ExecuteNonQueryAsync(ct);
                                LastFriendlyError = "Error inserting the new scores for this entrant.";
                                SQL = "INSERT INTO Scores (Panel, Judge, Entrant, Round, D1, D2, D3, D4, D5, D6, D7, D8, D9, D10, D11) ";
                                SQL += " VALUES (";
                                SQL += settings.Panel.ToString() + ",";
                                SQL += settings.JudgeNumber.ToString() + ",";
                                SQL += "-" + scores.GymnastID.ToString() + ",";
                                SQL += scores.Round.ToString();
                                // Writes D1 to D11 from indices 0 to 10; the derived twelfth value
                                // is not stored.
                                for (var i = 0; i <= 10; i++) { SQL += "," + scores.Deductions[i].ToString(); }
                                SQL += ")";
                                command.CommandText = SQL;
                                await command.ExecuteNonQueryAsync(ct);
                                // Success also needs the status update to 'ScoreOK'; if it fails,
                                // its own error messages are kept and false is returned even
                                // though the scores were inserted.
                                if (await SetPanelStatusAsync(settings.JudgeNumber, scores.GymnastID.ToString(), "ScoreOK", ct))
                                {
                                    LastFriendlyError = "";
                                    SavedOK = true;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            LastFriendlyError = "Score save operation was cancelled or timed out.";
                            LastSQLError = "Operation cancelled";
                        }
                        catch (Exception e)
                        {
                            // LastFriendlyError is left naming the stage that failed.
                            LastSQLError = e.ToString();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                LastFriendlyError = "Unable to connect to database - operation timed out.";
                LastSQLError = "Connection timeout";
            }
            catch (Exception e)
            {
                LastSQLError = e.ToString();
            }
            // Runs on every path that reaches the end, including success, where LastSQLError is
            // empty and stays unchanged.
            CleanupSQLError();
            return SavedOK;
        }
        //====================================================================================
        // Try to connect to the competition database and select Competition Information table
        //  This is used to test the connection
        //===================================================================================
        public async Task<bool> GetCompInfoAsync(System.Threading.CancellationToken ct)
        {
            try
            {
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    // Competition and TSVersion are cross-joined and only the first combined row
                    // is read.
                    using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT Name, Venue, CompetitionDate, Version from Competition, TSVersion ", conn))
                    {
                        using (NpgsqlDataReader reader = await cmd.ExecuteReaderAsync(ct))
                        {
                            if (!await reader.ReadAsync(ct))
                            {
                                LastFriendlyError = "Competition not found";
                                return false;
                            }
                            scores.Competition = reader[0].ToString();
                            // Empty fields get bracketed placeholders, so these three values are
                            // never blank after a successful read.
                            if (scores.Competition == "") scores.Competition = "<competition>";
                            scores.Venue = reader[1].ToString();
                            if (scores.Venue == "") scores.Venue = "<venue>";
                            scores.TheDate = reader[2].ToString();
                            if (scores.TheDate == "") scores.TheDate = "<date>";
                            scores.Version = reader[3].ToString();
                            // string.Compare orders the version strings as text, not as numbers,
                            // and each flag is true when the version sorts at or after the given
                            // one. These flags decide the columns and filters used by
                            // GetCurrentEntrantAsync and FilterRoundSQL.
                            scores.HasLabels = string.Compare(scores.Version, "80.02.14") >= 0;
                            scores.HasNumSkills = string.Compare(scores.Version, "80.03.02") >= 0;
                            scores.HasConcurrent = string.Compare(scores.Version, "80.03.05") >= 0;
                            // Without concurrent support the pass number is reset to 0, so
                            // FilterRoundSQL then adds no round condition.
                            if (!scores.HasConcurrent) settings.PassNumber = 0;


                            LastSQLError = "";
                            reader.Close();
                            LoadedOK = true;
                            return true;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation leaves LastSQLError as it was.
                LastFriendlyError = "Connection timed out";
                return false;
            }
            catch (Exception e)
            {
                LastFriendlyError = "Database connection failed";
                LastSQLError = e.Message;
                return false;
            }
        }
        //====================================================================================
        // Try to connect to the competition database and select Competition Settings table
        //  This is used to read competition settings
        //===================================================================================
        public async Task GetCompSettingsAsync(System.Threading.CancellationToken ct)
        {
            try
            {
                using (NpgsqlConnection conn = await OpenConnectionAsync(ct))
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT Name, IValue from Settings WHERE Name = 'DMTOneSkill'", conn))
                    {
                        using (NpgsqlDataReader reader = await cmd.ExecuteReaderAsync(ct))
                        {
                            // If the setting row is missing, DMTOneSkill keeps its previous value;
                            // a NULL IValue makes GetInt32 throw, and that is caught and recorded
                            // below.
                            if (await reader.ReadAsync(ct))
                            {
                                scores.DMTOneSkill = reader.GetInt32(1);
                                LastSQLError = "";
                                reader.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the raw message is kept, without cleanup, and LastFriendlyError is not set.
                LastSQLError = e.Message;
            }
        }
        //====================================================================================
        // Tidy up and discard useless error details from SQL exception object
        // Note: this is a process to make errors more understandable to the user
        //====================================================================================
        private void CleanupSQLError()
        {
            //Discard all the unnecessary stuff after the exception object
            int n = LastSQLError.IndexOf(" at Npgsql.NpgsqlConnector");
            // Drops everything from the first Npgsql stack-frame marker onwards; if the marker is
            // missing, IndexOf returns -1 and the text is kept whole.
            if (n > 0) LastSQLError = LastSQLError.Substring(0, n);
            //Discard the useless heading
            LastSQLError = LastSQLError.Replace("Npgsql.NpgsqlException (0x80004005):", "");
            LastSQLError = LastSQLError.Replace("Npgsql.PostgresException (0x80004005):", "");
            // Each check tests the text as it now stands and, on a match, replaces the whole
            // message with advice. The checks that use IndexOf > 0 ignore a phrase at the very
            // start of the text.
            if (LastSQLError.Contains("No route to host"))
            {
                LastSQLError = "Unable to contact the competition database server (" + settings.DBServer + ") - 'no route to host' reported.\n";
                LastSQLError += "Please check the server address in Settings and verify your wi-fi connection and configuration.";
            }
            if (LastSQLError.IndexOf("Could not resolve host") > 0)
            {
                LastSQLError = "The named database server is not recognised.\n";
                LastSQLError += "Please check that the tablet is connected to the right wireless network and that the server name is correct (or change it to an IP address).";
            }
            // Uses the database name now in Settings, so it matches only when that is the name the
            // server reported.
            if (LastSQLError.Contains("database \"" + settings.DBName + "\" does not exist"))
            {
                LastSQLError = "There is no competition database called '" + settings.DBName + "' on the current server\n";
                LastSQLError += "Please check the database name in Settings.";
            }
            if (LastSQLError.Contains("TimeoutException"))
            {
                LastSQLError = "The competition database server (" + settings.DBServer + ") did not respond.\n";
                LastSQLError += "There may be a network problem, but more likely there is no competition database called '" + settings.DBName + "'\n";
                LastSQLError += "Please check the server address and database name in Settings.";
            }
            if (LastSQLError.IndexOf("Network is unreachable") > 0)
            {
                LastSQLError = "There is no network connection to the database server.\n";
                LastSQLError += "Please check that the server address is correct, and that the tablet is connected to the right wireless network.";
            }
            if (LastSQLError.IndexOf("Connection refused") > 0)
            {
                LastSQLError = "Connection to the server (" + settings.DBServer + ") has been blocked by a firewall (port 5432 is required), or there is no database installed on the server.\n";
                LastSQLError += "Please check that the server address is correct, that the firewall is allowing access and that PostgreSQL has been installed correctly.";
            }
            if (LastSQLError.IndexOf("Timeout during connection") > 0)
            {
                LastSQLError = "There is no database running on the server (" + settings.DBServer + "), or access to port 5432 is blocked by a firewall.\n";
                LastSQLError += "Please check that the server address is correct, that the PostgreSQL service is running and that the firewall is allowing traffic on port 5432.";
            }
            if (LastSQLError.IndexOf("no pg_hba.conf entry") > 0)
            {
                string s;
                int i, j;
                i = LastSQLError.IndexOf("host");  
                j = LastSQLError.IndexOf(", user");
                // Takes the address quoted after "host" in the server message: for text like host
                // "H", user ..., starting at i + 6 skips host and the opening quote, and length j
                // - i - 7 stops before the closing quote. If either marker is missing, "?" is
                // shown.
                if ((i > 0) && (j > i + 5)) s = LastSQLError.Substring(i + 6, j - i - 7);
                else s = "?";
                LastSQLError = $"The database server ({settings.DBServer}) does not allow this device ({s}) to connect.\n ";
                LastSQLError += "Please edit the database pg_hba.conf file (in the database 'data' folder) to allow this connection. ";
            }
            if (LastSQLError.IndexOf("password authentication failed") > 0)
            {
                LastSQLError = "The database username or password is wrong.\n";
                LastSQLError += "Please set the correct username and password in Settings, or disable authentication in the pg_hba.conf file. ";
            }
            if (LastSQLError.IndexOf("28000: role") > 0)
            {
                LastSQLError = "The database username is wrong.\n";
                LastSQLError += "Please set the correct username in Settings.";
            }
        }
    }
}
