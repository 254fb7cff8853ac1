/*
 * Checks that Set stores a handle under a name and Get gives it back, and that Get returns 0 for a
 * name never set. It also checks that a second Set of the same name throws and keeps the first
 * handle, and that a null name throws ArgumentNullException.
 */
using IronSoftware.Shared;
using System;
using Xunit;

namespace IronSoftware.Tests
{
    /// <summary>
    /// The table is shared by the whole process, so each test uses names of its own.
    /// </summary>
    public sealed class SharedNativeResourceFactoryTests
    {
        [Fact]
        public void SetStoresAHandleThatGetGivesBack()
        {
            SharedNativeResourceFactory.Set("tests.handle", 42);

            Assert.Equal(42, SharedNativeResourceFactory.Get("tests.handle"));
            Assert.Equal(0, SharedNativeResourceFactory.Get("tests.never-set"));
        }

        [Fact]
        public void SecondSetOfANameAndANullNameThrow()
        {
            SharedNativeResourceFactory.Set("tests.twice", 1);

            // Assert.Throws<Exception> passes only when the thrown type is exactly Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => SharedNativeResourceFactory.Set("tests.twice", 2));
            Assert.Equal(1, SharedNativeResourceFactory.Get("tests.twice"));
            // The null-forgiving operator only silences the nullable warning; a real null still
            // reaches Get.
            Assert.Throws<ArgumentNullException>(() => SharedNativeResourceFactory.Get(null!));
        }
    }
}
