/*
 * CheckBox holding an integer id, initially -1, and an absence flag, initially false.
 */
namespace MaintenanceLog.Views;

class MyCheckBox: CheckBox
{
    public int myID = -1;
    public bool absence = false;
}
