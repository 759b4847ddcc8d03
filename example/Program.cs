/*
 * With six arguments, inserts or updates an event in a Google calendar; then, as with two
 * arguments, it fetches the event by calendar and id and prints its fields. Any failure prints a
 * message and returns 1.
 */
using System;
using MelroRa;

const string key = "service-account.json";
string errorMessage;
if (args.Length == 6)
{
    var descriptor = new EventDescriptor { Id = args[1], Summary = args[2], Description = args[3], Start = DateTime.Parse(args[4]), End = DateTime.Parse(args[5]) };
    if (!Class.InsertOrUpdateEvent(key, args[0], descriptor, out errorMessage))
    {
        Console.WriteLine(errorMessage);
        return 1;
    }
    // The read below uses descriptor.Id, because the write fills it in when the given id is empty.
    args = new[] { args[0], descriptor.Id };
}
else if (args.Length != 2)
{
    Console.WriteLine("Usage : CALENDRIER ID [RÉSUMÉ DESCRIPTION DÉBUT FIN]");
    return 1;
}

EventDescriptor e = Class.GetEvent(key, args[0], args[1], out errorMessage);
if (e == null)
{
    Console.WriteLine(errorMessage ?? "Événement introuvable : " + args[1]);
    return 1;
}
Console.WriteLine($"ID : {e.Id}\nRésumé : {e.Summary}\nDescription : {e.Description}\nDébut : {e.Start:s}\nFin : {e.End:s}");
return 0;
