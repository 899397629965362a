/*
 * Checks that every data row in the first worksheet of a second workbook has a matching row in the
 * first worksheet of a first workbook. A match needs the same whole-cell key in column A and equal
 * text in columns B, C and E. Main drives Excel through interop: it clears running Excel
 * processes, resets two log files under a result path prefix, opens both workbooks in one Excel
 * instance, and compares them row by row. Each unmatched row is appended to Comparelog.log, and
 * the outcome goes to CompareRst.log, which holds "false" on failure and stays empty on success.
 */
using System;
using System.Linq;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using System.IO;
using System.Collections;



namespace CompareExcel
{
    class Program
    {
        /// <summary>
        /// args must hold at least three entries: the first workbook path, the second workbook path
        /// and a result prefix. Fewer entries throw before any file or Excel work starts.
        /// </summary>
        static void Main(string[] args)
        {

            // Every process named EXCEL is killed, including ones this program did not start, so
            // the workbooks open in a fresh instance.
            Process[] processes = Process.GetProcesses(); 
            foreach (Process p in processes)
            {
                if (p.ProcessName == "EXCEL")
                {
                    p.Kill();
                }
            }



            string DatafilePath1 = args[0];

            string DatafilePath2 = args[1];

            // Resultpath is joined to file names by plain concatenation, so it needs its own
            // trailing separator: "C:\out\" gives "C:\out\CompareRst.log", while "C:\out" gives
            // "C:\outCompareRst.log".
            string Resultpath = args[2];

            //删除存在的CompareRst

            if (System.IO.File.Exists(Resultpath + @"CompareRst.log") == true)
            {
                System.IO.File.Delete(Resultpath + @"CompareRst.log");
            }

            if (System.IO.File.Exists(Resultpath + @"Comparelog.log") == true)
            {
                System.IO.File.Delete(Resultpath + @"Comparelog.log");
            }

            // Creates an empty Comparelog.log, so the appends made in the loop start from a fresh
            // file for this run.
            FileStream file = new FileStream(Resultpath + @"Comparelog.log", FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(file, Encoding.GetEncoding("UTF-8"));
            sw.Close();
            file.Close();


            // Starts true and is only ever cleared; a row count difference, an unmatched row or
            // any exception sets it to false.
            bool rst = true;
            object missing = System.Reflection.Missing.Value;
            Excel.Application xExcel = new Excel.ApplicationClass();
            Excel.Workbook xBook = null;
            Excel.Workbook xBook2 = null;

            // A workbook that cannot be opened fails the comparison; Excel is still quit and the
            // result file written.
            try
            {
                // The missing values leave every optional Open argument at Excel's default.
                xBook = xExcel.Workbooks.Open(DatafilePath1, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                //打开xlsx文件
                Excel.Worksheet xSheet = (Excel.Worksheet)xBook.Worksheets[1];

                xBook2 = xExcel.Workbooks.Open(DatafilePath2, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                //打开xlsx文件
                Excel.Worksheet xSheet2 = (Excel.Worksheet)xBook2.Worksheets[1];

                //第二张表总行数
                int rows2 = xSheet2.UsedRange.Rows.Count;

                //第一张表总行数
                int rows = xSheet.UsedRange.Rows.Count;
                //第一张表总行数与第二张表不等，比较失败
                if (rows2 != rows)
                {
                    // Differing used-range row counts fail at once, and no per-row entries are
                    // written to Comparelog.log.
                    rst = false;
                }
                else //行数相等
                {
                    //第一行为标题
                    for (int i = 2; i <= rows2; i++)
                    {

                        // Row 1 is treated as a header, so rows 2 to rows2 of the second sheet are
                        // checked. Each row is searched for in all of the first sheet's column A,
                        // so the two sheets' row order need not match.
                        string key = "";
                        string valB = "";
                        string valC = "";
                        Boolean found = false;

                        // This read has no inner catch. An empty key cell makes Value2 null, so
                        // ToString throws, the outer catch ends the whole loop, and the comparison
                        // fails.
                        key = xSheet2.get_Range("A" + i.ToString(), missing).Value2.ToString();

                        // A blank cell gives a null Value2, whose ToString throws, and the catch
                        // turns it into "". A blank cell therefore matches only a blank cell on
                        // the other side. Values compare as ToString text, so numbers match by
                        // their formatted text.
                        try
                        {
                            valB = xSheet2.get_Range("B" + i, missing).Value2.ToString();
                        }
                        catch (Exception ex)
                        {
                            valB = "";
                        }




                        try
                        {
                            valC = xSheet2.get_Range("C" + i, missing).Value2.ToString();
                        }
                        catch (Exception ex)
                        {

                            valC = "";
                        }

                        String valE = "";

                        try
                        {
                            valE = xSheet2.get_Range("E" + i, missing).Value2.ToString();
                        }
                        catch (Exception ex)
                        {

                            valE = "";
                        }


                        // Holds the row numbers already visited for this key, so the code can tell
                        // when FindNext has wrapped back to a row it has seen.
                        ArrayList rowslist = new ArrayList();

                        // Searches column A of the first sheet for a cell equal to the whole key;
                        // xlWhole makes partial matches not count. A null result means the key is
                        // absent, and the row fails.
                        Excel.Range firstHit = ((Excel.Range)xSheet.Columns[1, Type.Missing]).Find(key, missing, missing, Excel.XlLookAt.xlWhole, missing, Excel.XlSearchDirection.xlNext, missing, missing, missing);

                        if (firstHit != null)
                        {
                            var firstAddress = firstHit.get_Address(missing, missing, Excel.XlReferenceStyle.xlA1, missing, missing);

                            // The address comes back as "$A$7". Dropping the first character gives
                            // "A$7", and splitting on '$' gives "A" and "7", so element 1 is the
                            // row number as text.
                            var firstRow = firstAddress.Substring(1).Split('$')[1];

                            rowslist.Add(firstRow);

                            string excelvalB = "";

                            string excelvalC = "";

                            string excelvalE = "";



                            try
                            {
                                excelvalB = xSheet.get_Range("B" + firstRow, missing).Value2.ToString();
                            }
                            catch (Exception ex)
                            {
                                excelvalB = "";
                            }


                            try
                            {
                                excelvalC = xSheet.get_Range("C" + firstRow, missing).Value2.ToString();
                            }
                            catch (Exception ex)
                            {

                                excelvalC = "";
                            }

                            try
                            {
                                excelvalE = xSheet.get_Range("E" + firstRow, missing).Value2.ToString();
                            }
                            catch (Exception ex)
                            {

                                excelvalE = "";
                            }

                            // All three columns must match on the same first-sheet row; matching B
                            // on one duplicate and C on another does not count.
                            if (valB.Equals(excelvalB) && valC.Equals(excelvalC) && valE.Equals(excelvalE))
                            {

                                found = true;
                            }

                            Excel.Range nextHit = null;

                            // FindNext continues from the previous hit and wraps to the top of the
                            // column after the last match.
                            if (!found)
                                nextHit = ((Excel.Range)xSheet.Columns[1, Type.Missing]).FindNext(firstHit);

                            while ((!found) && nextHit != null)
                            {


                                var nextAddress = nextHit.get_Address(missing, missing, Excel.XlReferenceStyle.xlA1, missing, missing);

                                var nextRow = nextAddress.Substring(1).Split('$')[1];



                                // A repeated row means the search has gone all the way round. The
                                // loop then ends with found still false, so the row fails.
                                if (!rowslist.Contains(nextRow))
                                {

                                    rowslist.Add(nextRow);

                                    try
                                    {
                                        excelvalB = xSheet.get_Range("B" + nextRow, "B" + nextRow).Value2.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        excelvalB = "";
                                    }


                                    try
                                    {
                                        excelvalC = xSheet.get_Range("C" + nextRow, "C" + nextRow).Value2.ToString();
                                    }
                                    catch (Exception ex)
                                    {

                                        excelvalC = "";
                                    }

                                    try
                                    {
                                        excelvalE = xSheet.get_Range("E" + nextRow, "E" + nextRow).Value2.ToString();
                                    }
                                    catch (Exception ex)
                                    {

                                        excelvalE = "";
                                    }

                                    if (valB.Equals(excelvalB) && valC.Equals(excelvalC) && valE.Equals(excelvalE))
                                    {

                                        found = true;

                                    }

                                    // Advancing only in this branch keeps the loop bounded: each
                                    // pass either records a new row or stops.
                                    nextHit = ((Excel.Range)xSheet.Columns[1, Type.Missing]).FindNext(nextHit);
                                }
                                else
                                {
                                    found = false;
                                    nextHit = null;
                                }
                            }

                        }




                        if (found == false)
                        {
                            // Opens and closes the log for each failed row, so earlier entries are
                            // on disk even if a later step throws.
                            file = new FileStream(Resultpath + @"Comparelog.log", FileMode.Append, FileAccess.Write);
                            sw = new StreamWriter(file, Encoding.GetEncoding("UTF-8"));
                            // i is the row number in the second workbook's sheet, not in the
                            // first.
                            string log = "Row:" + i + " in exported csv: Fail";

                            sw.WriteLine(log);
                            sw.Close();
                            file.Close();
                            rst = false;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // The comparison did not finish, so it cannot pass.
                rst = false;
            }
            finally
            {
                // 对所打开的Excel文件关闭，不保存文件
                if (xBook != null)
                    xBook.Close(missing, missing, missing);

                if (xBook2 != null)
                    xBook2.Close(missing, missing, missing);

                // Runs whether or not the comparison threw, so Excel does not stay open; the
                // workbooks were closed first without saving.
                xExcel.Quit();

                // FileMode.Create truncates any old result. A passing run leaves this file empty,
                // and only a failing run writes "false".
                FileStream rstfile = new FileStream(Resultpath + @"CompareRst.log", FileMode.Create, FileAccess.Write);
                StreamWriter rstsw = new StreamWriter(rstfile, Encoding.GetEncoding("UTF-8"));
                if (rst == false)
                    rstsw.Write("false");
                rstsw.Flush();
                rstsw.Close();
                rstfile.Close();


                // A second sweep kills any EXCEL process still alive after Quit, again including
                // processes this program did not start.
                processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (p.ProcessName == "EXCEL")
                    {
                        p.Kill();
                    }
                }
            }






        }
    }

}
