// Stands in for the phone (Android + MAUI's Android platform): the terminal the user holds it through.
// Usage: Device [--server URL] [--storage URL] [--data DIR], then commands on standard input (type "help").
using System.Globalization;
using System.Text.RegularExpressions;
using RegistroHorario.Device;

const string Help = """
tap N | type N TEXT | toggle N | answer TEXT | tab NAME | back | scan TEXT | push TOPIC key=value ... (key="a b")
intent key=value ... | link URI | jobs | location LAT LON | offline | online | deny PERMISSION | pick PATH | wait | quit
""";

var options = new PhoneOptions();
for (int i = 0; i + 1 < args.Length; i += 2)
    switch (args[i])
    {
        case "--server": options.Server = args[i + 1]; break;
        case "--storage": options.Storage = args[i + 1]; break;
        case "--data": options.DataDir = args[i + 1]; break;
        default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
    }

// The app's own console output is its log (logcat): it goes to standard error, the screen to standard output.
var screen = Console.Out;
Console.SetOut(Console.Error);
var phone = Phone.Boot(options);
screen.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string rest = line.Trim().Split(' ', 2)[^1];
    // key=value pairs; a value with spaces goes in double quotes.
    Dictionary<string, string> Pairs() => Regex.Matches(line, @"(\S+)=(""([^""]*)""|\S*)")
        .ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
    try
    {
        switch (words[0])
        {
            case "quit": return 0;
            case "help": screen.WriteLine(Help); continue;
            case "tap": phone.Tap(int.Parse(words[1])); break;
            case "type": phone.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : ""); break;
            case "toggle": phone.Toggle(int.Parse(words[1])); break;
            case "answer": phone.Answer(words.Length > 1 ? rest : ""); break;
            case "tab": phone.Tab(rest); break;
            case "back": phone.Back(); break;
            case "scan": phone.Scan(rest); break;
            case "push": phone.Push(words[1], Pairs()); break;
            case "intent": phone.Intent(Pairs()); break;
            case "link": phone.Link(rest); break;
            case "jobs": phone.Jobs(); break;
            case "location": phone.Location(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture)); break;
            case "offline": phone.Offline(); break;
            case "online": phone.Online(); break;
            case "deny": phone.Deny(rest); break;
            case "pick": phone.Pick(rest); break;
            case "wait": phone.Wait(); break;
            default: screen.WriteLine("? " + Help); continue;
        }
    }
    catch (Exception e) when (e is ArgumentException or InvalidOperationException or FormatException or IndexOutOfRangeException)
    {
        screen.WriteLine("! " + e.Message);
        continue;
    }
    screen.Write(phone.Screen());
}
return 0;
