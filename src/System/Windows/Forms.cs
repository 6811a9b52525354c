/*
 * Declares an empty internal class in the System.Windows namespace, with no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace System.Windows
{
    class Forms
    {
        
    }
}
