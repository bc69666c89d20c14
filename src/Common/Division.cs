namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// Product ids of the themed divisions, as listed in Pids.
    /// </summary>
    public enum Division
    {
        swtor = 42,
        swtor_te = 43,
        swtor_ptr = 44,
        swtor_sb = 49
    }
}
