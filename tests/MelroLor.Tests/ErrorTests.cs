using MelroLor;
using Xunit;

namespace MelroLor.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void ContainsErrorReason_ChecksOnlyTheFirstDetailWithThatReason()
        {
            var error = new Error
            {
                errors = new System.Collections.Generic.List<ErrorDetails>
                {
                    new ErrorDetails { reason = "fieldHasInvalidValue", location = "topic" },
                    new ErrorDetails { reason = "fieldHasInvalidValue", location = "schedule.start_time" }
                }
            };
            Assert.True(error.ContainsErrorReason(" fieldHasInvalidValue "));
            Assert.False(error.ContainsErrorReason("fieldHasInvalidValue", "schedule.start_time"));
            Assert.False(new Error().ContainsErrorReason("fieldHasInvalidValue"));
        }
    }
}
