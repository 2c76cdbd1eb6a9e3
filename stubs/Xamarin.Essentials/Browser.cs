// Stand-in for Xamarin.Essentials' Browser on the phone: the device stand-in has no browser, so
// the address is printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }
}
