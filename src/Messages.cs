using System.Net.Sockets;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace T_Judge;

// Sent by UDPListener, with its UdpClient.
public class JoinMessage(UdpClient value) : ValueChangedMessage<UdpClient>(value);
public class UpdateSettingsMessage(UdpClient value) : ValueChangedMessage<UdpClient>(value);
public class ReloadMessage(UdpClient value) : ValueChangedMessage<UdpClient>(value);
public class ScoresMessage(UdpClient value) : ValueChangedMessage<UdpClient>(value);

// Sent by the pages, with the name of the page that sends them.
public class ConfirmMessage(string value) : ValueChangedMessage<string>(value);
public class SendItemMessage(string value) : ValueChangedMessage<string>(value);
