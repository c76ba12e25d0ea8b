/*
 * Copies a source stream into a new file on a background thread that the constructor starts, while
 * callers poll BytesRead, Percent and Uploaded from other threads. The worker reads 4096-byte
 * chunks and adds each count to _bytesRead. It stores any failure in Exception instead of
 * throwing. Uploaded becomes true when the worker stops, whether it finished or failed, so check
 * Exception afterwards.
 */
using System;
using System.IO;

using System.Threading;

public class FileUploadThread
{
    private long _bytesRead;

    private Thread _uploadThread;

    private string _filename;
    private Stream _stream;
    private bool _uploaded;
    private Exception _exception;

    public long BytesRead
    {
        get { return _bytesRead; }
    }

    public long Length
    {
        get { return _stream.Length; }
    }

    public bool Uploaded
    {
        get { return _uploaded; }
    }

    public int Percent
    {
        get
        {
            // Integer division truncates, so 2048 of 4096 bytes gives 50, and a zero-length stream
            // throws DivideByZeroException.
            return (int)(BytesRead * 100 / Length);
        }
    }

    public string strPercent
    {
        get
        {
            string rstrPercent = (BytesRead * 100 / Length).ToString();
            if (rstrPercent != "0")
            {
                if (rstrPercent.IndexOf(".") >= 0 && (rstrPercent.Length - rstrPercent.IndexOf(".") - 1) >= 2)
                {
                    rstrPercent = rstrPercent .Substring(0, rstrPercent .IndexOf(".") + 3);
                }
            }
            return rstrPercent;
        }
    }


    public Exception Exception
    {
        get { return _exception; }
    }

    public FileUploadThread(string filename, Stream stream)
    {
        _filename = filename;
        _stream = stream;
        _uploaded = false;
        _exception = null;

        // Create a thread that will stream the content.
        _uploadThread = new Thread(uploadThread);

        // Start streaming.
        _uploadThread.Start();
    }

    public void Cancel()
    {
        _uploadThread.Abort();
    }

    private void uploadThread()
    {
        // Buffer to transfer data.
        byte[] buffer = new byte[4096];
        int bytesRead = 0;

        // Upload file to server.
        try
        {
            // FileMode.Create overwrites any existing file at _filename.
            using (FileStream fs = new FileStream(_filename, FileMode.Create))
            {
                // Read the source stream into the buffer.
                while ((bytesRead = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Write the bytes to the new file.
                    fs.Write(buffer, 0, bytesRead);
                    _bytesRead += bytesRead;

                    // Pausing 100 ms per chunk caps throughput near 4096 bytes per 100 ms, about
                    // 40 KB per second.
                    Thread.Sleep(100);
                }
            }



        }
        catch (Exception e)
        {
            // Stored so the polling thread can read it through Exception; Uploaded is still set
            // below.
            _exception = e;
        }

        _uploaded = true;
    }
}
