// Stand-in for the message server that the master registers with and for the client programs
// that perform the actions. It is not the real server or the real clients: it keeps a list of the
// registered clients, forwards messages to them, and answers each PerformAction at once as the
// performer named in the message, reporting the action started and finished and its time row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

class Client
{
    public string Name = "";
    public IPEndPoint EndPoint;
    public string InterestedData = "";
}

static class Program
{
    const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss:ffffff";
    static readonly Dictionary<string, Client> Clients = new Dictionary<string, Client>();
    static readonly UdpClient Socket = new UdpClient();
    static string ParticipantID = "";

    static Dictionary<string, string> GetPairs(string text)
    {
        Dictionary<string, string> pairs = new Dictionary<string, string>();
        foreach (string piece in text.Split(';'))
            if (piece.IndexOf(':') >= 0)
                pairs[piece.Substring(0, piece.IndexOf(':')).Trim()] = piece.Substring(piece.IndexOf(':') + 1).Trim();
        return pairs;
    }

    static string Value(Dictionary<string, string> pairs, string name)
    {
        return pairs.TryGetValue(name, out string value) ? value : "";
    }

    static void Send(Client client, string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        Socket.Send(data, data.Length, client.EndPoint);
        Console.WriteLine("sent to " + client.Name + ": " + text);
    }

    static void SendTo(string interestedData, string text)
    {
        foreach (Client client in Clients.Values.Where(c => c.InterestedData == interestedData).ToList())
            Send(client, text);
    }

    static void PerformAction(string performer, string actionText)
    {
        Dictionary<string, string> action = GetPairs(actionText);
        DateTime start = DateTime.Now;
        string started = start.ToString(DateTimeFormat) + " at " + performer + "\tstarted action: ActionID:" +
                         Value(action, "ActionID") + ";ActionName:" + Value(action, "ActionName");
        if (action.ContainsKey("ActionLocation"))
            started += ";ActionLocation:" + action["ActionLocation"];
        SendTo("FOR_MASTER", "[FOR_MASTER][]ShowStatus#" + started);

        DateTime end = DateTime.Now;
        SendTo("FOR_MASTER", "[FOR_MASTER][]ShowStatusAndWriteLog#" + end.ToString(DateTimeFormat) + " at " + performer +
                             "\tfinished action: ActionID:" + Value(action, "ActionID") + ";ActionName:" + Value(action, "ActionName") + ";");
        SendTo("FOR_MASTER", "[FOR_MASTER][]WriteLog#<ActionTime>" + string.Join("\t", DateTime.Now.ToString(DateTimeFormat), ParticipantID,
                             Value(action, "SessionID"), Value(action, "ConditionID"), Value(action, "TrialNum"), Value(action, "ActionID"),
                             start.ToString(DateTimeFormat), end.ToString(DateTimeFormat), (end - start).TotalMilliseconds));
    }

    static void Handle(string text)
    {
        if (text.StartsWith("NewClient#"))
        {
            Dictionary<string, string> pairs = GetPairs(text.Substring("NewClient#".Length));
            Client client = new Client
            {
                Name = Value(pairs, "Name"),
                EndPoint = new IPEndPoint(IPAddress.Parse(Value(pairs, "IP")), Convert.ToInt32(Value(pairs, "Port"))),
                InterestedData = Value(pairs, "InterestedData")
            };
            Clients[client.Name] = client;
            return;
        }
        if (text.StartsWith("RemoveClient#"))
        {
            Clients.Remove(Value(GetPairs(text.Substring("RemoveClient#".Length)), "Name"));
            return;
        }
        if (!text.StartsWith("[") || text.IndexOf(']') < 0)
            return;
        string target = text.Substring(1, text.IndexOf(']') - 1);
        if (target == "FOR_ALL")
        {
            if (text.Contains("SetVariable#"))
            {
                Dictionary<string, string> variables = GetPairs(text.Substring(text.IndexOf("SetVariable#") + "SetVariable#".Length));
                if (variables.ContainsKey("ParticipantID"))
                    ParticipantID = variables["ParticipantID"];
            }
            foreach (Client client in Clients.Values.ToList())
                Send(client, text);
            return;
        }
        SendTo(target, text);
        string rest = text.Substring(text.IndexOf(']') + 1);
        if (target == "MASTER_EVENT" && rest.StartsWith("[") && rest.Contains("]PerformAction#"))
            PerformAction(rest.Substring(1, rest.IndexOf(']') - 1), rest.Substring(rest.IndexOf("PerformAction#") + "PerformAction#".Length));
    }

    static void Main()
    {
        Dictionary<string, string> config = GetPairs(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "UniExpNetwork.cfg")));
        int port = Convert.ToInt32(config["ServerPort"]);
        UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Any, port));
        Console.WriteLine("Stand-in message server listening on UDP port " + port);
        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            string text = Encoding.UTF8.GetString(listener.Receive(ref sender));
            Console.WriteLine("received from " + sender + ": " + text);
            try
            {
                Handle(text);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
        }
    }
}
