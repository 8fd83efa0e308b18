/*
 * Label holding an integer id, initially -1, plus two MyShiftLabel references and one MySiteLabel
 * reference.
 */
namespace MaintenanceLog.Views;

public class MyChangeButton : Label
{
    public int myID = -1;
    public MyShiftLabel msl;
    public MyShiftLabel msl2;
    public MySiteLabel msl3;
}
