/*
 * Records one field's name with its old and new string values.
 */
namespace PrimaryContactTool.ActPlugin
{
    public class FieldHistory
    {
        public string FieldName { get; set; }
        public string OriginalValue { get; set; }
        public string NewValue { get; set; }
    }
}
