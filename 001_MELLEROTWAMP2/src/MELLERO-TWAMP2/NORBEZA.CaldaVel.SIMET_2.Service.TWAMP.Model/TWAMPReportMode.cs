namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP.Model
{
    public class TWAMPReportMode
    {
        //Report of Google-originated tests (NTP referenced clock start-time)
        public const int rmGoogle = 1;
    }
}
