/// <summary>
/// Maps a path to one of sixteen hex-digit codes: start at 51, add seven times each character, and
/// take the remainder mod 16.
/// </summary>
public class AbFolderGroup
{
    public static string[] group_list = new string[]
    {
        "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F"
    };
    public static string CalcGroupCode(string path)
    {
        int key = 51;
        for (int i = 0; i < path.Length; ++i)
        {
            key += path[i] * 7;
        }
        int num = key % group_list.Length;
        return group_list[num];
    }
}
