/*
 * Plain data holders: an email record with addressee, subject, body and status fields, and a
 * name-and-ID pair for clients.
 */
using System;
using Microsoft.Maui.Controls.Xaml;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public class EmailQueue
{
    public int DOC_ID;
    public DateTime Date;

    public string To;
    public string Subject;
    public string Body;
    public string Status;
}

internal class ClientDisplay
{
    public string Name { get; set; }
    public int ID { get; set; }
}
