// Finds a direction-finder unit, connects to it, prints its serial number and shuts it down.
using DopplerDFLibrary;

var cts = new CancellationTokenSource();
var found = new TaskCompletionSource();
// The report of a lost unit also comes here, with Found false.
var search = DFManager.FindDFsOnNetwork(cts.Token, new Progress<DFIdentification>(df => { if (df.Found) found.TrySetResult(); }));

Console.WriteLine("Looking for units...");
if (await Task.WhenAny(found.Task, Task.Delay(TimeSpan.FromSeconds(30))) != found.Task)
{
    Console.WriteLine("No unit found.");
    return 1;
}

DFIdentification unit = DFManager.GetAnUnusedDF();
Console.WriteLine($"Found {unit.DFModel} at {unit.IPAddressStr}:{unit.IPort} ({DFManager.DFCount} in all)");

var directionFinder = new DirectionFinder(unit.IPAddressStr, unit.IPort);
if (!await directionFinder.StartDirectionFinder())
{
    Console.WriteLine("The unit did not answer.");
    return 1;
}
Console.WriteLine($"Serial number: {directionFinder.SerialNumber}");
directionFinder.ShutdownDF();
cts.Cancel();
return 0;
