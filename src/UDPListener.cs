/*
 * Listens for UDP broadcasts on a fixed port and turns "TScore" control packets from a panel
 * manager into actions on this judging device. StartListenerAsync receives datagrams until
 * cancelled and passes each one to HandlePacketAsync. That method parses the pipe-separated text,
 * filters it by panel, judge and pass number, and then joins a database, loads the next entrant or
 * applies test deductions. Settings, scores and data are taken from the running App when listening
 * starts, so packet handling depends on StartListenerAsync having set them. Results reach the UI
 * through WeakReferenceMessenger messages, and a lock on settings makes packets that arrive
 * mid-processing get dropped rather than queued.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Storage;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace T_Judge;
internal class UDPListener
{
    private readonly Data _data;

    public UDPListener(Data data)
    {
        _data = data;
    }

    private CancellationToken _ct;
    private const Int32 listenPort = 11001;
    private Settings settings;
    private Scores scores;
    private Data data;
    /// <summary>
    /// Version of the last handled "Next" packet. It starts at -3 and never returns to that value
    /// once a "Next" is handled, because negative versions are stored as 0.
    /// </summary>
    private Int32 VersionN = -3;

    public async Task StartListenerAsync(CancellationToken ct)
    {
        _ct= ct;
        // The cast assumes Application.Current is an App, and HandlePacketAsync relies on these
        // three references being set here.
        settings = (Application.Current as App).settings;
        scores = (Application.Current as App).scores;
        data = (Application.Current as App).data;
        using var udp = new UdpClient(listenPort);
        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Cancellation surfaces here as OperationCanceledException and ends the loop.
                    // Any other failure from receiving or handling is swallowed, so one bad packet
                    // does not stop listening.
                    var result = await udp.ReceiveAsync(ct);
                    await HandlePacketAsync(result.Buffer, udp, ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            udp?.Dispose();
        }
    }

    private async Task HandlePacketAsync(byte[] bytes, UdpClient listener, CancellationToken ct)
    {
        String[] TextBits;
        String[] SubBits;
        String MsgString = "";
        string DBServer = "";
        string DBName = "";
        string MyIPAddr = "";
        Int32 PanelNo = 0;
        Int32 JudgeNo = 0;
        int PassNo = 0;
        Int32 Version = 0;

        // A zero timeout makes this a try-acquire that never waits.
        if (!await settings.ProcessingLock.WaitAsync(0, ct))
            return;   // someone is already processing; drop this packet

        try
        {
            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);
            Console.WriteLine($"====================>Received broadcast from {groupEP} :");
            MsgString = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            // Expected layout is "TScore|command|panel|judge|version|payload...", with field 7
            // carrying the pass number when present.
            TextBits = MsgString.Split('|');
            if (TextBits.Length > 5 && TextBits[0] == "TScore")
            {
                PanelNo = Utils.SafeStringToInt(TextBits[2], 0);
                JudgeNo = Utils.SafeStringToInt(TextBits[3],0);
                Version = Utils.SafeStringToInt(TextBits[4], 0);
                PassNo = 0;
                if (TextBits.Length > 7)
                {
                    PassNo = Utils.SafeStringToInt(TextBits[7],0);
                }
                // A target of 0 or less, including a field that parses to the default 0, addresses
                // every panel. The judge and pass checks below work the same way, and a local pass
                // number below 1 accepts any pass.
                if (PanelNo == settings.Panel || PanelNo < 1)
                {
                    if (JudgeNo == settings.JudgeNumber || JudgeNo < 1)
                    {
                        if (PassNo == settings.PassNumber || PassNo < 1 || settings.PassNumber<1)
                        {
                            switch (TextBits[1])
                            {
                                case "Join":// join, from manager to all judges on panel
                                    DBServer = TextBits[5];
                                    DBName = TextBits[6];
                                    if (TextBits.Length > 8)
                                    { MyIPAddr = TextBits[8]; }  // old managers may not send this.
                                    else
                                    { MyIPAddr = ""; }
                                    if (MyIPAddr != "")
                                    {
                                        // Only a changed server, database or address, or the first
                                        // join, triggers saving and reloading. A repeated Join
                                        // with identical values just marks the panel as joined
                                        // again below.
                                        if (settings.DBServer != DBServer || settings.DBName != DBName || settings.MyIPAddr!= MyIPAddr || !settings.Initialised)
                                        {
                                            Console.WriteLine("=======================>Setting database and server");
                                            settings.Initialised = true;
                                            settings.MyIPAddr = MyIPAddr;
                                            settings.DBServer = DBServer;
                                            settings.DBName = DBName;
                                            settings.SaveSettings();
                                            // Competition settings are fetched and scores are
                                            // reset only when the competition info loaded
                                            // successfully.
                                            if(await data.GetCompInfoAsync(ct))
                                            {
                                                await data.GetCompSettingsAsync(ct);
                                                data.ResetScores();
                                            }
                                            await _data.SetPanelJoinedAsync(MyIPAddr, ct);
                                            WeakReferenceMessenger.Default.Send(new JoinMessage(listener));
                                            WeakReferenceMessenger.Default.Send(new UpdateSettingsMessage(listener));
                                        }
                                        await data.SetPanelJoinedAsync(settings.MyIPAddr, ct);
                                    }
                                    // Returning here still releases the lock in the finally block.
                                    if (Version >= 0) return;   // not to be processed
                                    break;
                                case "Mess":  // Reboot, Power off/on,etc.
                                    MsgString = TextBits[5];
                                    break;
                                case "Next":   // next gymnast to judge
                                    // For example, with VersionN at 2, the current gymnast
                                    // repeated at version 2 is ignored, while version 3 reloads
                                    // and sets VersionN to 3. A negative version is stored as 0,
                                    // so repeated negative versions never match and always reload.
                                    bool IsSame = Utils.SafeStringToInt(TextBits[5], 0) == scores.GymnastID;
                                    // only change for new gymnast or 'recalled' score, or when panel just joined in problem
                                    if (IsSame && Version == VersionN) break;
                                    VersionN = (Version < 0) ? 0 : Version;  // now matching the incoming version
                                    // this is done so that if there is a network error, the version is changed in the sender and the 
                                    // message will be re-sent to us.
                                    Console.WriteLine("=======================>Getting next entrant\n");
                                    await data.GetCurrentEntrantAsync(ct);
                                    WeakReferenceMessenger.Default.Send(new ReloadMessage(listener));
                                    break;
                                case "Test":  // Submit test 
                                    Int32 Gymnast = Utils.SafeStringToInt(TextBits[5], 0);
                                    // Deductions sent for any gymnast other than the current one
                                    // are ignored.
                                    if (Gymnast != scores.GymnastID) break;
                                    Console.WriteLine("=======================>Submitting test score\n");
                                    SubBits = TextBits[6].Split(",");
                                    // Only the first 11 comma-separated values are used. Slots
                                    // beyond the supplied count keep their old values, and
                                    // unparseable entries become -1 through the default.
                                    for (Int32 i = 0; i < 11; i++)
                                    {
                                        if (SubBits.Length > i)
                                            scores.Deductions[i] = Utils.SafeStringToInt(SubBits[i], -1);
                                    }
                                    scores.Recalculate();
                                    WeakReferenceMessenger.Default.Send(new ScoresMessage(listener));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            settings.ProcessingLock.Release();  // always release
        }
    }
}
