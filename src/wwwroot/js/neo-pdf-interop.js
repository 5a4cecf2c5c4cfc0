// NeoPdfViewer interop: the PDF itself is shown by the browser in the viewer's iframe; this module
// prints and saves the document.
let printFrame = null;

function removePrintFrame() {
    printFrame?.remove();
    printFrame = null;
}

function fileNameOf(source) {
    const path = new URL(source, document.baseURI).pathname;
    return decodeURIComponent(path.substring(path.lastIndexOf('/') + 1)) || 'documento.pdf';
}

export const NeoPdfViewer = {
    // The iframe needs no script to show the document.
    initViewer(source) { },

    // Loads the document in a hidden frame and opens the browser's print dialog for it.
    print(source) {
        if (!source) {
            window.print();
            return;
        }
        removePrintFrame();
        const frame = document.createElement('iframe');
        frame.style.cssText = 'position:fixed;width:0;height:0;border:0;visibility:hidden';
        frame.addEventListener('load', () => {
            try {
                frame.contentWindow.focus();
                frame.contentWindow.print();
            } catch {
                window.open(source, '_blank');
            }
        }, { once: true });
        frame.src = source;
        document.body.appendChild(frame);
        printFrame = frame;
    },

    // Saves the document under the name its URL ends with.
    download(source) {
        if (!source) return;
        const link = document.createElement('a');
        link.href = source;
        link.download = fileNameOf(source);
        document.body.appendChild(link);
        link.click();
        link.remove();
    },

    dispose() {
        removePrintFrame();
    }
};
