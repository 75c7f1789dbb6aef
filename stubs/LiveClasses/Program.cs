// Stand-in for the live-class program: connects to the pipe "LiveClasses", prints the line it is
// served, appends it to received.txt beside this program (AppContext.BaseDirectory), then runs
// until killed.
using System.IO.Pipes;

try
{
    using var pipe = new NamedPipeClientStream(".", "LiveClasses", PipeDirection.In);
    pipe.Connect(5000); // retries until the server listens, for up to 5 s
    var line = new StreamReader(pipe).ReadLine();
    Console.WriteLine(line);
    File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "received.txt"), line + "\n");
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
}
Thread.Sleep(Timeout.Infinite);
