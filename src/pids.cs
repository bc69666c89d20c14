/*
 * Integer product ids that the ChangeTheme switches compare against to pick a theme.
 */
namespace Ixtelin.Daltevia.Settings
{
    class Pids
    {
        public const int PID_SWTOR_MOUSE = 42;
        public const int PID_SWTOR_WMOUSE = 49;
        public const int PID_SWTOR_KB = 43;        
        public const int PID_SWTOR_HS = 44;
        public const int PID_NAGA = 21;
    }
}
