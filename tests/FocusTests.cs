/*
 * Checks where keyboard focus lands after values are handed to the add-in found by its export
 * name. Each test builds a fresh page with Show, which pumps the message loop so timers and
 * activation settle, then sets the value directly or by Enter in the Value box.
 */
using ExampleHost;
using Microsoft.Dynamics.Framework.UI.Extensibility.WinForms;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

// One class: Windows Forms under Mono wants one thread.
public class FocusTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own add-in.
    /// </summary>
    private readonly StringControlAddInBase addIn = Host.LoadAddIn("Ahead_EXFocus");
    private Form page;

    private void Show(string value = null)
    {
        page = Host.CreatePage(addIn, value);
        page.Show();
        page.Activate();
        Pump();
    }

    // Gives the 50 ms focus timer and the window manager their turn.
    private static void Pump()
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < 300)
            Application.DoEvents();
    }

    private Control Field(int id)
    {
        // The page is named with its GUID, so recomputing FieldName finds the same field that
        // CreatePage named.
        return page.Controls[Host.FieldName(new Guid(page.Name), id)];
    }

    private Control ValueBox()
    {
        Control box = page.Controls["Value"];
        box.Focus();
        Pump();
        // Asserted so that later focus checks start from a known focused control.
        Assert.True(box.Focused);
        return box;
    }

    public void Dispose()
    {
        page.Dispose();
    }

    [Theory]
    [InlineData(1)]
    [InlineData(70000)]
    public void IdEnteredOnThePageFocusesItsField(int id)
    {
        Show();
        ValueBox().Text = "ID" + id;
        SendKeys.Send("{ENTER}");
        Pump();
        // The Enter handler copies the text unchanged, so the trailing semicolon is expected from
        // the add-in.
        Assert.Equal("ID" + id + ";", addIn.Value);
        Assert.True(Field(id).Focused);
    }

    [Fact]
    public void StFocusesItsFieldAtTheNextRepaint()
    {
        Show();
        Control box = ValueBox();
        addIn.Value = "ST2;";
        Pump();
        Assert.True(box.Focused);
        addIn.Control.Invalidate();
        Pump();
        Assert.True(Field(2).Focused);
    }

    [Fact]
    public void StGivenAsThePageOpensFocusesAtTheFirstPaint()
    {
        Show("ST70000;");
        Assert.True(Field(70000).Focused);
    }

    [Fact]
    public void KbTypesIntoTheFocusedControl()
    {
        Show();
        Control field = Field(2);
        field.Focus();
        addIn.Value = "KBabc;";
        Pump();
        Assert.Equal("abc", field.Text);
    }

    [Theory]
    [InlineData("IDx;")]
    [InlineData("ID99;")]
    [InlineData("")]
    public void ValueWithoutAFieldLeavesTheFocus(string value)
    {
        Show();
        Control box = ValueBox();
        // 99 is not among the page's field ids, so none of these values names a field.
        addIn.Value = value;
        Pump();
        Assert.True(box.Focused);
    }

    [Fact]
    public void ValueSetBeforeTheControlHasAParentIsOnlyStored()
    {
        // Set before Show, when the control has not yet been added to any page.
        addIn.Value = "ID2;KBabc;";
        Show();
        Assert.Equal("ID2;KBabc;", addIn.Value);
        Assert.False(Field(2).Focused);
        foreach (Control control in page.Controls)
            Assert.False(control is TextBox && control.Text.Length > 0);
    }
}
