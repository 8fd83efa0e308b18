namespace MaintenanceLog
{
    // A server call that could not be delivered: the function string to send again and why it failed
    public class FailData
    {
        public string function;
        public string error;
    }
}
