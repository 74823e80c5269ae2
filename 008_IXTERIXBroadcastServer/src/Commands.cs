/*
 * Declares the routed command Convert, owned by Commands, for UI bindings.
 */
using System.Windows.Input;

namespace IXTERIX.BroadcastServer
{
    public class Commands
    {
        public static readonly RoutedCommand Convert = new RoutedCommand("Convert", typeof(Commands));
    }
}
