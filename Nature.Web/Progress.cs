/*
 * Holds the progress of one upload: total content length, bytes read so far, state and start time.
 * The setters lock on the instance while writing, and the getters read without taking the lock.
 */
using System;

public class Progress {
    public Progress(long contentLength, string uploadId) {
        this.contentLength = contentLength;
        // Start is the local time when the object was created, so callers can combine it with
        // BytesRead to measure progress over time.
        this.start = DateTime.Now;
        this.uploadId = uploadId;
    }
    public void SetBytesRead(long bytesRead) {
        lock (this)
            this.bytesRead = bytesRead;
    }
    public void SetState(UploadState state) {
        lock (this)
            this.state = state;
    }
    public long ContentLength {
        get { return contentLength; }
    }
    public long BytesRead {
        get { return bytesRead; }
    }
    public UploadState State {
        get { return state; }
    }
    public DateTime Start {
        get { return start; }
    }
    private string UploadId {
        get { return uploadId; }
    }

    private long bytesRead;
    private long contentLength = 0;
    private DateTime start;
    private UploadState state;
    private string uploadId = "";
}
