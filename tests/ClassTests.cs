using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using MelroRa;
using Xunit;

// Starts the stand-in Google server from this folder, holding the calendar "agenda", and stops it after the tests.
public sealed class CalendarServer : IDisposable
{
    /// <summary>
    /// --Logging:LogLevel:Default=Warning holds '=', so the server skips only that argument and
    /// agenda is the one calendar.
    /// </summary>
    private readonly Process process = Process.Start(new ProcessStartInfo("dotnet", "CalendarServer.dll agenda --Logging:LogLevel:Default=Warning") { WorkingDirectory = AppContext.BaseDirectory });

    public CalendarServer()
    {
        for (int i = 0; ; i++)
            try { new TcpClient("127.0.0.1", 8085).Dispose(); return; }
            catch (SocketException) when (i < 100) { Thread.Sleep(100); }
    }

    public void Dispose() => process.Kill();
}

public class ClassTests : IClassFixture<CalendarServer>
{
    private const string Key = "service-account.json", Calendar = "agenda";

    private static EventDescriptor NewDescriptor(string id) => new EventDescriptor
    {
        Id = id, Summary = "Réunion", Description = "Salle 2", Start = new DateTime(2026, 12, 14, 10, 0, 0), End = new DateTime(2026, 12, 14, 11, 30, 0)
    };

    [Fact]
    public void NewEventGetsAnIdAndIsReadBack()
    {
        // An empty id is replaced during the insert, in this same descriptor object, by one that
        // IsIdValid accepts.
        EventDescriptor descriptor = NewDescriptor("");
        Assert.True(Class.InsertOrUpdateEvent(Key, Calendar, descriptor, out string errorMessage), errorMessage);
        Assert.True(descriptor.IsIdValid());

        EventDescriptor read = Class.GetEvent(Key, Calendar, descriptor.Id, out errorMessage);
        Assert.Null(errorMessage);
        Assert.Equal((descriptor.Id, "Réunion", "Salle 2", descriptor.Start, descriptor.End), (read.Id, read.Summary, read.Description, read.Start, read.End));
    }

    [Fact]
    public void StoredEventIsUpdatedById()
    {
        EventDescriptor descriptor = NewDescriptor(null);
        Assert.True(Class.InsertOrUpdateEvent(Key, Calendar, descriptor, out string errorMessage), errorMessage);
        descriptor.Summary = "Réunion déplacée";
        // The id set by the first call makes this second call update the stored event rather than
        // add one.
        Assert.True(Class.InsertOrUpdateEvent(Key, Calendar, descriptor, out errorMessage), errorMessage);
        Assert.Equal("Réunion déplacée", Class.GetEvent(Key, Calendar, descriptor.Id, out _).Summary);
    }

    [Fact]
    public void UnknownIdIsAbsentUntilAnEventIsInsertedUnderIt()
    {
        string id = Guid.NewGuid().ToString("N");
        Assert.Null(Class.GetEvent(Key, Calendar, id, out string errorMessage));
        // An absent event gives null with no message, so the caller can tell it from a failed
        // request.
        Assert.Null(errorMessage);
        Assert.True(Class.InsertOrUpdateEvent(Key, Calendar, NewDescriptor(id), out errorMessage), errorMessage);
        Assert.Equal(id, Class.GetEvent(Key, Calendar, id, out _).Id);
    }

    [Fact]
    public void InvalidIdIsRefused()
    {
        Assert.False(Class.InsertOrUpdateEvent(Key, Calendar, NewDescriptor("ab-12"), out string errorMessage));
        Assert.StartsWith("ID invalide", errorMessage);
    }

    [Fact]
    public void MissingOrMalformedKeyAndUnknownCalendarAreReported()
    {
        Assert.Null(Class.GetEvent("absent.json", Calendar, "abc12", out string errorMessage));
        Assert.StartsWith("Fichier non trouvé", errorMessage);
        // Written into the Other folder under the test directory, so bad.json is found but fails
        // to read as a key, unlike absent.json.
        System.IO.File.WriteAllText(AppContext.BaseDirectory + "Other/bad.json", "{\"private_key\":\"x\"}");
        Assert.False(Class.InsertOrUpdateEvent("bad.json", Calendar, NewDescriptor(""), out errorMessage));
        Assert.StartsWith("Lecture de bad.json", errorMessage);
        Assert.False(Class.InsertOrUpdateEvent(Key, "autre", NewDescriptor(""), out errorMessage));
        Assert.StartsWith("Sélection du calendrier Google autre", errorMessage);
    }
}
