/*
 * Runs the program's entry point with arguments and checks its console output for an image, for no
 * argument and for a missing file.
 */
using System;
using System.IO;
using Xunit;

public class OCRWorkerTests
{
    // Runs the program's own Main with what it prints going to output.
    private static void Run(StringWriter output, params string[] args)
    {
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            typeof(MyWaitUtil<>).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            // Restoring the writer in finally keeps a run that throws, as in the missing-file
            // test, from leaving Console redirected for the tests after it.
            Console.SetOut(console);
        }
    }

    [Fact]
    public void PrintsTheWordsInAnImage()
    {
        var output = new StringWriter();
        Run(output, "words.png");
        Assert.Equal("Seven green apples", output.ToString().Trim());
    }

    [Fact]
    public void PrintsNothingWithNoArgument()
    {
        var output = new StringWriter();
        Run(output);
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void MissingFileReportsErrorAndThrows()
    {
        var output = new StringWriter();
        // MethodInfo.Invoke wraps whatever Main throws in a TargetInvocationException, so
        // ThrowsAny accepts any exception type here.
        Assert.ThrowsAny<Exception>(() => Run(output, "missing.png"));
        Assert.Equal("Error or Canceled", output.ToString().Trim());
    }
}
