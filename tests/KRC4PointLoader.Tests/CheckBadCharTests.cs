using System;
using SyvaRa;
using Xunit;

namespace KRC4PointLoader.Tests
{
    /// <summary>
    /// CheckBadChar is internal, and Mono cannot load a friend of an assembly that carries
    /// ThemeInfo, so the tests reach it through reflection on the built assembly.
    /// </summary>
    public class CheckBadCharTests
    {
        private readonly object checker = Activator.CreateInstance(
            typeof(KrlModulErrorFinder).Assembly.GetType("PointLoader.ViewModel.CheckBadChar", true));

        private object Call(string method, string text)
        {
            return checker.GetType().GetMethod(method).Invoke(checker, new object[] { text });
        }

        [Fact]
        public void Purge_replaces_listed_characters_with_entities_and_keeps_the_rest()
        {
            Assert.Equal("&lt;a&b\u00A0&szlig;&quot;&gt;", Call("Purge", "<a&b\u00A0ß\">"));
        }

        [Fact]
        public void Purge_returns_text_without_listed_characters_unchanged()
        {
            Assert.Equal("", Call("Purge", ""));
            Assert.Equal("a'b&c", Call("Purge", "a'b&c"));
        }

        [Fact]
        public void StringIsOk_is_false_for_a_listed_character_and_true_after_Purge()
        {
            Assert.False((bool)Call("StringIsOk", "x ÿ y"));
            Assert.True((bool)Call("StringIsOk", (string)Call("Purge", "x ÿ y")));
            Assert.True((bool)Call("StringIsOk", ""));
        }
    }
}
