/*
 * Checks that ReadExcelFile renders an .xlsx and an .xls copy of the same workbook identically.
 * Each sheet comes under a "<- name ->" line, with columns padded to a common width, numbers
 * right-aligned and three line breaks after the sheet.
 */
using System;
using System.IO;
using DradeVia;
using Xunit;

namespace DradeVia.Tests {
    public class ReadExcelFileTests {
        [Theory]
        [InlineData("book.xlsx")]
        [InlineData("book.xls")]
        public void SheetsComeOutAsAlignedColumnsWithNumbersRightJustified(string name) {
            string text = new DotNetWrapper().ReadExcelFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name));
            Assert.Equal("<- Fruit ->\r\n"
                + "Name     Qty   \r\n"
                + "apple      3   \r\n"
                + "banana   120   \r\n\r\n\r\n"
                + "<- Notes ->\r\n"
                + "hello   \r\n\r\n\r\n", text);
        }
    }
}
