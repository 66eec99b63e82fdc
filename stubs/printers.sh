#!/usr/bin/env bash
# 替身: 小票打印机. 保证 cupsd 在运行, 有两个 cups-pdf 队列 Receipt80 和 Receipt58;
# 每个打印作业成为 /var/spool/cups-pdf/receipts 下的一个 PDF.
set -e
conf=/etc/cups/cups-pdf.conf
grep -q '^Out /var/spool/cups-pdf/receipts$' $conf || sed -i 's|^Out .*|Out /var/spool/cups-pdf/receipts|; s|^#Label 0|Label 1|' $conf
mkdir -p /var/spool/cups-pdf/receipts
lpstat -r 2>/dev/null | grep -q 'is running' || cupsd
for queue in Receipt80 Receipt58; do
  lpstat -p $queue >/dev/null 2>&1 || lpadmin -p $queue -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
done
