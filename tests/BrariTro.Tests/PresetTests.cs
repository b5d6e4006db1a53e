/*
 * Checks that the presets loaded from ModelCollector.xml give a known controller path by group and
 * index, and throw InvalidOperationException for an unknown group or member name.
 */
using System;
using BrariTro.Episode1.Configuration;
using Xunit;

namespace BrariTro.Tests
{
    public class PresetTests
    {
        [Fact]
        public void UnknownNamesThrow()
        {
            TestGame.Run(content =>
            {
                ModelCollector presets = ModelCollector.Load(content, null, @"Configuration\ModelCollector.xml");
                Assert.Equal("controller/ready", presets["Controllers"][8].Path);
                Assert.Throws<InvalidOperationException>(() => presets["Nobody"]);
                // A known group still throws when the member name is not in it.
                Assert.Throws<InvalidOperationException>(() => presets["Controllers"]["Keyboard9"]);
            });
        }
    }
}
