/*
 * Runs the UninstallApplication entry point by reflection with chosen arguments. With no argument
 * or an empty one it returns normally, while a product code ends in a Win32Exception, which
 * reflection wraps in a TargetInvocationException.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Xunit;

namespace MultiTests
{
    public class UninstallApplicationTests
    {
        private static object Run(params string[] args)
        {
            MethodInfo main = Assembly.Load("UninstallApplication").EntryPoint;
            return main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void ReturnsWithoutProductCodeAndStartsTheInstallerWithOne()
        {
            Run();
            Run("");
            // A product code reaches the Windows Installer, which these machines lack.
            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => Run("{0000-1111}"));
            Assert.IsType<Win32Exception>(e.InnerException);
        }
    }
}
