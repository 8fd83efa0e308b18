/*
 * Plain data holders for users and their permissions: a User has integer fields per feature, a
 * list of Permission2 entries that each nest Permission3 entries, its own Permission3 list, and
 * the strings szArea and szJF. There are no methods, and every field is public and initialised, so
 * a new instance holds no null fields.
 */
using System.Collections.Generic;

using Microsoft.Maui.Controls.Xaml;

using MaintenanceLog.Views;

namespace MaintenanceLog.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
/// <summary>
/// Maintenance Permissions
/// </summary>
public class Permission3
{
    public int ID = 0;

    public string Name = "";

    public int State = 0;
}

public class Permission2
{
    public string Name = "";

    public bool State = false;

    /// <summary>
    /// Starts empty, so entries can be added without creating the list first.
    /// </summary>
    public List<Permission3> JF = new List<Permission3>();
}

public class User
{
    public int ID = 0;

    public int DID = 0;

    public string Name = "";

    public string SETID = "";

    public string Online = "";

    public string Password = "0";

    public int CarePlans = 0;

    public int RiskAssessments = 0;

    public int HealthAssessments = 0;

    public int BodyMap = 0;

    public int SocialCare = 0;

    public int Readings = 0;

    public int StaffDetails = 0;

    public int DCM = 0;

    public int Rota = 0;

    public int Evaluations = 0;

    public int Messages = 0;

    public int Optimised = 0;

    public int Clients = 0;

    public List<Permission2> Area = new List<Permission2>();

    public List<Permission3> JF = new List<Permission3>();

    public string szArea = "";

    public string szJF = "";
}
