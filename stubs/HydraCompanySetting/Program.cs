// Stand-in for HydraCompanySetting.exe, the company-setting program that HydraDownloader starts
// at the end of every run. That program is not part of this project: this one only logs the
// arguments it was started with and exits 0.
using System;

namespace HydraCompanySetting
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("[HydraCompanySetting] started with: " + string.Join(" ", args));
            return 0;
        }
    }
}
