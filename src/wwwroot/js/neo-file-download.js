// NeoFileDownload: fetches a file with progress reports and saves it under the given name.
export const NeoFileDownload = {
    async start(url, fileName, dotNetRef) {
        try {
            const response = await fetch(url);
            if (!response.ok) throw new Error(`El servidor respondió ${response.status} ${response.statusText}`.trim());

            const total = Number(response.headers.get('Content-Length')) || 0;
            const chunks = [];
            let received = 0;
            let reported = -1;
            if (response.body) {
                const reader = response.body.getReader();
                for (;;) {
                    const { done, value } = await reader.read();
                    if (done) break;
                    chunks.push(value);
                    received += value.length;
                    // A compressed response may deliver more bytes than its Content-Length.
                    const percent = total ? Math.min(100, Math.floor(received * 100 / total)) : null;
                    if (percent !== null && percent !== reported) {
                        reported = percent;
                        await dotNetRef.invokeMethodAsync('OnProgress', percent);
                    }
                }
            } else {
                chunks.push(new Uint8Array(await response.arrayBuffer()));
            }
            if (reported !== 100) await dotNetRef.invokeMethodAsync('OnProgress', 100);

            const blob = new Blob(chunks, { type: response.headers.get('Content-Type') || 'application/octet-stream' });
            const href = URL.createObjectURL(blob);
            const link = document.createElement('a');
            link.href = href;
            link.download = fileName || 'descarga';
            document.body.appendChild(link);
            link.click();
            link.remove();
            setTimeout(() => URL.revokeObjectURL(href), 10000);

            await dotNetRef.invokeMethodAsync('OnComplete', true, null);
        } catch (error) {
            await dotNetRef.invokeMethodAsync('OnComplete', false, error?.message || null);
        }
    }
};
