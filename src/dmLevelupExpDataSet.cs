using System.Collections.Generic;

public partial class dmLevelupExpDataSet<T> where T : dmLevelupExpData, new() {
    /// <summary>
    /// Reads the table: an array of rows, row [0] being level 1, each with its running total
    /// "exp". Each row's own exp is then worked out from the previous row's total (level 1 from 0).
    /// Returns false for anything but an array of rows.
    /// </summary>
    private bool LoadFromJson(JSONObject json) {
        var rows = new List<T>();
        if (json == null || !json.IsArray || !JsonTool.ParseList(json, ref rows)) {
            return JsonTool.Log("levelup table must be an array of rows");
        }
        int total = 0;
        foreach (T row in rows) {
            if (row == null) {
                return JsonTool.Log("levelup table has a null row");
            }
            total = row.CalcTotal(total);
        }
        items = rows;
        return true;
    }
}
